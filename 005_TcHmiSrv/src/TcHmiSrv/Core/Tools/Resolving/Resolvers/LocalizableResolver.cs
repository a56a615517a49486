/*
 * Handles the keys that alarms and messages share through ILocalizable, on behalf of AlarmResolver
 * and MessageResolver. The Try methods return false for unknown keys instead of throwing, so each
 * caller can fall back to its own switch and raise the missing-member error itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    internal static class LocalizableResolver
    {
        public static bool TryReadElement(ILocalizable current, string element, [NotNullWhen(true)] out object? result)
        {
            current.ThrowIfNull(nameof(current));
            element.ThrowIfNullOrEmpty(nameof(element));

            switch (element)
            {
                case "name": result = current.Name; return true;
                case "domain": result = current.Domain; return true;
                // "parameters" and "params" are aliases for the same member.
                case "parameters":
                case "params": result = current.Parameters; return true;
                case "severity": result = current.Severity; return true;
                default: result = null; return false;
            }
        }

        public static bool TryWriteElement(ILocalizable current, string element, object? value, Converter converter, [NotNullWhen(true)] out object? result)
        {
            current.ThrowIfNull(nameof(current));
            element.ThrowIfNullOrEmpty(nameof(element));

            // Only "name" is writable here. "domain" and "severity" return false and are written
            // by the caller's own cases. "parameters"/"params" also return false, and neither
            // caller has a case for them, so writing them throws there.
            switch (element)
            {
                case "name":
                    current.Name = ResolveHelper.Convert<string>(value, converter);
                    result = current.Name;
                    break;
                default:
                    result = null;
                    return false;
            }

            // On success, result holds the converted name as stored on the object.
            return true;
        }
    }
}
