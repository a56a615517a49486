/*
 * Handles the primitive types plus string, DateTime, TimeSpan and byte arrays under the "general"
 * namespace. GetDefinition maps each of these types to a fixed definition name, for example Int32
 * to "INT32" and byte[] to "BINARY". IsGeneralButNoString is public so other code can test for the
 * non-string part of this set on its own. Decimal is not a primitive type, so it falls outside
 * this provider.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Schema.Generation;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal sealed class GeneralJSchemaGenerationProvider : TcHmiJSchemaGenerationProvider<GeneralJSchemaGenerationProvider>
    {
        #region Constants and Fields

        /// <summary>
        /// Cached byte[] type, used both to recognise binary types and to map them to "BINARY".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_byteArrayType = typeof(Byte[]);

        #endregion


        #region Properties

        /// <summary>
        /// Namespace that the base class applies to the definitions produced here.
        /// </summary>
        protected override String Namespace => "general";

        #endregion


        #region Methods

        /// <summary>
        /// True for primitives, DateTime, TimeSpan and byte arrays. Strings are left out on
        /// purpose, and CanGenerateSchema adds them back separately.
        /// </summary>
        public static Boolean IsGeneralButNoString(Type objectType)
        {
            return
                objectType.IsPrimitive                  ||
                objectType == typeof(DateTime)          ||
                objectType == typeof(TimeSpan)          ||
                s_byteArrayType.IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Returns the definition name for a supported type, or null for a type this provider does
        /// not claim.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "In case no definition can be assembled, we do not want the increase complexity with tons of try/catch blocks.")]
        protected override String GetDefinition(Type objectType)
        {
            if (objectType.IsPrimitive)
            {
                if (objectType == typeof(Boolean))
                {
                    return "Boolean";
                }
                if (objectType == typeof(Byte))
                {
                    return "UINT8";
                }
                if (objectType == typeof(SByte))
                {
                    return "INT8";
                }
                if (objectType == typeof(Int16))
                {
                    return "INT16";
                }
                // Char is a 16-bit unsigned code unit, so it shares "UINT16" with UInt16.
                if (objectType == typeof(UInt16) ||
                    objectType == typeof(Char))
                {
                    return "UINT16";
                }
                // IntPtr maps to "INT32" and UIntPtr to "UINT32" whatever the pointer size of the
                // process.
                if (objectType == typeof(Int32) ||
                    objectType == typeof(IntPtr))
                {
                    return "INT32";
                }
                if (objectType == typeof(UInt32) ||
                    objectType == typeof(UIntPtr))
                {
                    return "UINT32";
                }
                if (objectType == typeof(Int64))
                {
                    return "INT64";
                }
                if (objectType == typeof(UInt64))
                {
                    return "UINT64";
                }
                if (objectType == typeof(Double))
                {
                    return "DOUBLE";
                }
                if (objectType == typeof(Single))
                {
                    return "FLOAT";
                }
                // Reached only for a primitive type that none of the checks above matched.
                throw new ArgumentException("The object type is primitive but unknown: " + objectType, nameof(objectType));
            }
            if (objectType == typeof(String))
            {
                return "String";
            }
            if (objectType == typeof(DateTime))
            {
                return "DateTime";
            }
            if (objectType == typeof(TimeSpan))
            {
                return "TimeSpan";
            }
            if (s_byteArrayType.IsAssignableFrom(objectType))
            {
                return "BINARY";
            }
            // Only a type that CanGenerateSchema would reject gets here.
            return null;
        }

        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "object",
            Justification = "Parameter name here represents a general object.")]
        public override Boolean CanGenerateSchema(Type objectType)
        {
            return IsGeneralButNoString(objectType) || objectType == typeof(String);
        }

        #endregion
    }
}
