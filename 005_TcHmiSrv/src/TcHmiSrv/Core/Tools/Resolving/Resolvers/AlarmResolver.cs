/*
 * Reads and writes members of an Alarm that are named by string keys. Both methods first offer the
 * key to LocalizableResolver for the members shared with other localizable objects, and fall back
 * to the alarm-specific switch only when that returns false. Keys that neither step knows end in a
 * missing-member exception. The constructor is private, so the single instance in DefaultResolver
 * is the only one.
 */
using System;
namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    internal sealed class AlarmResolver : Resolver<Alarm>
    {
        private AlarmResolver()
        {
        }

        public static AlarmResolver DefaultResolver { get; } = new AlarmResolver();

        public override object? ReadElement(Alarm current, string element)
        {
            // "name", "domain", "parameters"/"params" and "severity" are answered here, which is
            // why the switch below has no read case for them.
            if (LocalizableResolver.TryReadElement(current, element, out object? localizableResult))
            {
                return localizableResult;
            }

            switch (element)
            {
                case "id": return current.Id;
                case "timeRaised": return current.TimeRaised;
                case "timeCleared": return current.TimeCleared;
                case "timeConfirmed": return current.TimeConfirmed;
                case "alarmState": return current.AlarmState;
                case "confirmationState": return current.ConfirmationState;
                case "isActive": return current.IsActive;
                // A key unknown to both steps, such as "foo", throws the exception built by
                // ResolveHelper for the alarm's runtime type.
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }

        public override object? WriteElement(Alarm current, string element, object? value, Converter converter)
        {
            // LocalizableResolver writes only "name", so writes to "domain" and "severity" return
            // false there and are handled by the cases below.
            if (LocalizableResolver.TryWriteElement(current, element, value, converter, out object? localizableResult))
            {
                return localizableResult;
            }

            switch (element)
            {
                // Each write converts the raw value with ResolveHelper.Convert and the given
                // converter, assigns it, and returns the property read back, so the caller gets
                // the stored value rather than the input.
                case "domain": current.Domain = ResolveHelper.Convert<string>(value, converter); return current.Domain;
                case "severity": current.Severity = ResolveHelper.Convert<Severity>(value, converter); return current.Severity;
                case "id": current.Id = ResolveHelper.Convert<int>(value, converter); return current.Id;
                case "timeRaised": current.TimeRaised = ResolveHelper.Convert<DateTime>(value, converter); return current.TimeRaised;
                case "timeCleared": current.TimeCleared = ResolveHelper.Convert<DateTime>(value, converter); return current.TimeCleared;
                case "timeConfirmed": current.TimeConfirmed = ResolveHelper.Convert<DateTime>(value, converter); return current.TimeConfirmed;
                case "alarmState": current.AlarmState = ResolveHelper.Convert<AlarmState>(value, converter); return current.AlarmState;
                case "confirmationState": current.ConfirmationState = ResolveHelper.Convert<AlarmConfirmationState>(value, converter); return current.ConfirmationState;
                case "isActive": current.IsActive = ResolveHelper.Convert<bool>(value, converter); return current.IsActive;
                default: throw ResolveHelper.CreateMissingMemberException(current.GetType(), element);
            }
        }
    }
}
