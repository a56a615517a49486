/*
 * Request context as public fields: the session, an integer request type, the domain, a hash and a
 * subscription id.
 */
namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct ContextData
	{
#pragma warning disable IDE1006 // Namensstile
		public SessionData _session;
		public int _requestType;
		public string _domain;
		public uint _hash;
		public uint _subscriptionId;
#pragma warning restore
	}
}
