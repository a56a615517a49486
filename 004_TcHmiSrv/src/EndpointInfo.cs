using System;


namespace TcHmiSrv
{
	/// <summary>
	/// Flags containing characteristic properties of an endpoint.
	/// </summary>
	[
		Flags
	]
	public enum EndpointInfo
	{
		/// <summary>
		/// An endpoint with no special properties.
		/// </summary>
		EndpointInfo_None = 0x0,
		/// <summary>
		/// Indicates an endpoint that sends requests to an endpoint within the same process.
		/// </summary>
		EndpointInfo_Local = 0x1,
		/// <summary>
		/// Indicates an endpoint that was not initially requested with a request.
		/// Such an endpoint will usually not be addressed by a response and is a good candidate for an event target.
		/// </summary>
		EndpointInfo_Remote = 0x2,
		/// <summary>
		/// Indicates an endpoint that only exists for the internal needs of the HMI Engine.
		/// Such an endpoint must not be used for events or non-response commands.
		/// </summary>
		EndpointInfo_Internal = 0x4,
		/// <summary>
		/// Indicates an endpoint that will temporarily go offline if the target that provided it goes offline.
		/// </summary>
		EndpointInfo_Persistent = 0x8,
	}
}
