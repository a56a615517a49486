/*
 * Holds a session's id, user, locale, endpoint info and socket id in a SessionData struct. The
 * public constructor stores them without checks, and each property reads straight from the struct.
 */
using System;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientSession
    {
        public ClientSession(String id, String user, String locale, Int32 endpointInfo, UInt32 socketId)
        {
            SessionData = new SessionData()
            {
                _id = id,
                _user = user,
                _locale = locale,
                _endpointInfo = endpointInfo,
                _socketId = socketId
            };
        }

        internal ClientSession(SessionData data)
        {
            SessionData = data;
        }

        internal SessionData SessionData { get; }
        
        public String Id => SessionData._id;

        public String User => SessionData._user;

        public String Locale => SessionData._locale;

        public Int32 EndpointInfo => SessionData._endpointInfo;

        public UInt32 SocketId => SessionData._socketId;
    }
}
