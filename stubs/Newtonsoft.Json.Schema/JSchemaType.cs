// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// The JSON types a schema allows ("type" keyword); several may be combined.
    /// </summary>
    [Flags]
    public enum JSchemaType
    {
        None = 0,
        String = 1,
        Number = 2,
        Integer = 4,
        Boolean = 8,
        Object = 16,
        Array = 32,
        Null = 64,
    }

    /// <summary>
    /// Reads and writes the "type" keyword: one name or an array of names.
    /// </summary>
    internal static class JSchemaTypeHelper
    {
        #region Methods

        private static readonly JSchemaType[] s_types = (JSchemaType[])System.Enum.GetValues(typeof(JSchemaType));

        public static JSchemaType Parse(JToken token)
        {
            JSchemaType result = JSchemaType.None;
            foreach (JToken name in token.Type == JTokenType.Array ? token : new JArray(token))
            {
                result |= System.Enum.Parse<JSchemaType>((string)name, true);
            }
            return result;
        }

        public static void Write(JsonWriter writer, JSchemaType type)
        {
            List<string> names = new List<string>();
            foreach (JSchemaType item in s_types)
            {
                if (item != JSchemaType.None && type.HasFlag(item))
                {
                    names.Add(item.ToString().ToLowerInvariant());
                }
            }
            if (names.Count == 1)
            {
                writer.WriteValue(names[0]);
                return;
            }
            writer.WriteStartArray();
            names.ForEach(writer.WriteValue);
            writer.WriteEndArray();
        }

        #endregion
    }
}
