/*
 * Shared camelCase element names plus two small helpers, one for converter calls and one for
 * missing-member errors.
 */
using System;
using TcHmiSrv.Core.General;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    internal static class ResolveHelper
    {
        public const string PropertyNameAlarmState = "alarmState";
        public const string PropertyNameConfirmationState = "confirmationState";
        public const string PropertyNameDomain = "domain";
        public const string PropertyNameId = "id";
        public const string PropertyNameIsActive = "isActive";
        public const string PropertyNameName = "name";
        public const string PropertyNameParameters = "parameters";
        public const string PropertyNameParams = "params";
        public const string PropertyNamePayload = "payload";
        public const string PropertyNamePayloadType = "payloadType";
        public const string PropertyNameSession = "session";
        public const string PropertyNameSeverity = "severity";
        public const string PropertyNameTimeCleared = "timeCleared";
        public const string PropertyNameTimeConfirmed = "timeConfirmed";
        public const string PropertyNameTimeRaised = "timeRaised";
        public const string PropertyNameTimeReceived = "timeReceived";

        /// <summary>
        /// Calls converter with typeof(T) and casts the result, so Convert&lt;int&gt;(value,
        /// converter) asks for an int. A converter returning another type, such as a boxed long,
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static T Convert<T>(object value, Converter converter)
        {
            converter.ThrowIfNull(nameof(converter));
            return (T)converter(value, typeof(T));
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers write throw themselves. It
        /// carries the type's full name and the element, as ObjectResolver's failure does.
        /// </summary>
        public static Exception CreateMissingMemberException(Type type, string element)
        {
            type.ThrowIfNull(nameof(type));
            return new MissingMemberException(type.FullName, element);
        }
    }
}
