/*
 * Wraps the per-request context in a ContextData struct: session, request type, domain, hash and
 * subscription id. The public constructor requires a session and stores only its SessionData.
 * Session builds a fresh ClientSession around that data on every read.
 */
using System;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientContext
    {
        public ClientContext(ClientSession session, int requestType, string domain, uint hash, uint subscriptionId)
        {
            session.ThrowIfNull("session");

            ContextData = new ContextData()
            {
                _session = session.SessionData,
                _requestType = requestType,
                _domain = domain,
                _hash = hash,
                _subscriptionId = subscriptionId
            };
        }

        internal ClientContext(ContextData data)
        {
            ContextData = data;
        }

        internal ContextData ContextData { get; }

        public ClientSession Session => new ClientSession(ContextData._session);

        public int RequestType => ContextData._requestType;

        public string Domain => ContextData._domain;

        public UInt32 Hash => ContextData._hash;

        public UInt32 SubscriptionId => ContextData._subscriptionId;
    }
}
