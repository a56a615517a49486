/*
 * Reads and writes members of an Event that are named by string keys. Event does not go through
 * LocalizableResolver, so both methods check their own arguments before switching on the key. The
 * constructor is private, so the single instance in DefaultResolver is the only one.
 */
using System;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    internal sealed class EventResolver : Resolver<Event>
    {
        private EventResolver()
        {
        }

        public static EventResolver DefaultResolver { get; } = new EventResolver();

        public override object? ReadElement(Event current, string element)
        {
            current.ThrowIfNull(nameof(current));
            element.ThrowIfNullOrEmpty(nameof(element));
            switch (element)
            {
                case "timeReceived": return current.TimeReceived;
                case "session": return current.Session;
                case "payload": return current.Payload;
                // When there is no payload this reports ValueType.Null, so reading "payloadType"
                // works even on an event without a payload.
                case "payloadType": return current.Payload?.Type ?? ValueType.Null;
                case "name": return current.Name;
                case "domain": return current.Domain;
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }

        public override object? WriteElement(Event current, string element, object? value, Converter converter)
        {
            current.ThrowIfNull(nameof(current));
            element.ThrowIfNullOrEmpty(nameof(element));
            switch (element)
            {
                case "timeReceived": current.TimeReceived = ResolveHelper.Convert<DateTime>(value, converter); return current.TimeReceived;
                case "session": current.Session = ResolveHelper.Convert<Session>(value, converter); return current.Session;
                // Assigning "payload" replaces the whole Value, so a later read of "payloadType"
                // follows the new value's type.
                case "payload": current.Payload = ResolveHelper.Convert<Value>(value, converter); return current.Payload;
                // With no payload, a new Value of the requested type is created and attached.
                // Otherwise the existing payload is retyped in place and its identity is kept.
                case "payloadType":
                    var payloadType = ResolveHelper.Convert<ValueType>(value, converter);
                    var payload = current.Payload;
                    if (payload is null)
                    {
                        current.Payload = new Value { Type = payloadType };
                        payload = current.Payload;
                    }
                    else
                    {
                        payload.Type = payloadType;
                    }

                    // Returns the type read back from the payload, covering both the newly created
                    // and the retyped case.
                    return payload.Type;
                case "name": current.Name = ResolveHelper.Convert<string>(value, converter); return current.Name;
                case "domain": current.Domain = ResolveHelper.Convert<string>(value, converter); return current.Domain;
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }
    }
}
