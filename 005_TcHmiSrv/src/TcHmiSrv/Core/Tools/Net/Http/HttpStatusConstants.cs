/*
 * Caches three HttpStatus objects, each built once from an HttpStatusCode and then returned as the
 * same instance on every read.
 */
using System.Net;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	internal static class HttpStatusConstants
	{
		/// <summary>
		/// The implicit conversion sets the message through RetrieveMessage and the protocol
		/// version to 1.1.
		/// </summary>
		public static HttpStatus OK { get; } = HttpStatusCode.OK;

		public static HttpStatus Created { get; } = HttpStatusCode.Created;

		public static HttpStatus NotFound { get; } = HttpStatusCode.NotFound;
	}
}
