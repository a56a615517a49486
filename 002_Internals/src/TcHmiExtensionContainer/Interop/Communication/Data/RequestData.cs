/*
 * Pairs a request id with an optional context and an optional command.
 */
namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct RequestData
	{
		public uint _id;
		public ContextData? _context;
		public CommandData? _command;
	}
}
