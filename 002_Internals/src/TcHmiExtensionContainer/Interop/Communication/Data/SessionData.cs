/*
 * Session details: id, user and locale, an integer endpoint info, and a socket id.
 */
namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct SessionData
	{
		public string _id;
		public string _user;
		public string _locale;
		public int _endpointInfo;
		public uint _socketId;
	}
}
