/*
 * Reads and writes members of a Message that are named by string keys. Shared localizable keys are
 * tried first through LocalizableResolver. On read, only "timeRaised" is message-specific. On
 * write, "domain" and "severity" are also handled here, because LocalizableResolver writes only
 * "name". DefaultResolver holds the only instance.
 */
using System;
namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    internal sealed class MessageResolver : Resolver<Message>
    {
        private MessageResolver()
        {
        }

        public static MessageResolver DefaultResolver { get; } = new MessageResolver();

        public override object? ReadElement(Message current, string element)
        {
            if (LocalizableResolver.TryReadElement(current, element, out object? localizableResult))
            {
                return localizableResult;
            }

            // Read cases for "name", "domain", "parameters" and "severity" already returned above,
            // so only "timeRaised" remains.
            switch (element)
            {
                case "timeRaised": return current.TimeRaised;
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }

        public override object? WriteElement(Message current, string element, object? value, Converter converter)
        {
            // If the key is not "name", this returns false and the switch below decides, throwing
            // for keys it does not list.
            if (LocalizableResolver.TryWriteElement(current, element, value, converter, out object? localizableResult))
            {
                return localizableResult;
            }

            switch (element)
            {
                case "domain": current.Domain = ResolveHelper.Convert<string>(value, converter); return current.Domain;
                case "severity": current.Severity = ResolveHelper.Convert<Severity>(value, converter); return current.Severity;
                case "timeRaised": current.TimeRaised = ResolveHelper.Convert<DateTime>(value, converter); return current.TimeRaised;
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }
    }
}
