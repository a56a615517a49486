/*
 * Couples the request being answered with an optional error, left null when absent.
 */
namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct ResponseData
	{
		public RequestData _request;
		public ErrorData? _error;
	}
}
