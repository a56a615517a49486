/*
 * Converts ResultPair values to and from a JSON object with an integer "result" holding the
 * ErrorValue and a string "text". One shared instance is exposed through Converter, since the
 * constructor is private. Each reading hook below gets one property name and value, and returns
 * true only when it matched that property.
 */
using System;
using System.Diagnostics;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;

using Newtonsoft.Json;
using TcHmiSrv.Core;

namespace TcHmiExtensionContainer.Interop.Converters
{
    internal sealed class DirectResultPairJsonConverter : DirectJsonConverter<ResultPair>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResult = "result";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameText = "text";

        private DirectResultPairJsonConverter() : base(JsonType.Object)
        {
        }

        public static DirectResultPairJsonConverter Converter { get; } = new DirectResultPairJsonConverter();

        /********************************************************************************************/
        /********************************* SERIALIZATION METHODS ************************************/
        /********************************************************************************************/

        #region Serialization methods

        protected override void Serialize(JsonWriter writer, ResultPair value, JsonSerializer serializer)
        {
            // The enum goes out as its integer value, which DeserializeNumber casts back to
            // ErrorValue.
            writer.Write(DirectResultPairJsonConverter.PropertyNameResult, Convert.ToInt32(value.Result));
            writer.Write(DirectResultPairJsonConverter.PropertyNameText, value.Text);
        }

        #endregion Serialization methods

        /********************************************************************************************/
        /******************************** DESERIALIZATION METHODS ***********************************/
        /********************************************************************************************/

        #region Deserialization methods

        protected override bool DeserializeNumber(ref ResultPair existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            // Convert.ToInt32 rounds fractions to the nearest even integer, so 2.5 becomes 2, and
            // it throws OverflowException beyond the Int32 range. The cast does not check for a
            // defined ErrorValue member. Other names leave existingValue unchanged.
            if (propertyName == DirectResultPairJsonConverter.PropertyNameResult)
                existingValue.Result = (ErrorValue)Convert.ToInt32(value);
            else
                return false;

            return true;
        }

        protected override bool DeserializeString(ref ResultPair existingValue, string propertyName, string value)
        {
            // The string is stored as is; any other name returns false and leaves existingValue
            // unchanged.
            if (propertyName == DirectResultPairJsonConverter.PropertyNameText)
                existingValue.Text = value;
            else
                return false;

            return true;
        }

        #endregion Deserialization methods
    }
}
