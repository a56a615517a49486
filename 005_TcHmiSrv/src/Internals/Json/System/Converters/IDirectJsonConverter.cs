/*
 * Non-generic contract for reading a JSON value as an Object and writing an Object back.
 */
using JetBrains.Annotations;
using System;
using System.Text.Json;

namespace Internals.Json.System.Converters;

internal interface IDirectJsonConverter
{
    Object ReadJson(ref Utf8JsonReader reader, JsonSerializerOptions options);

    void WriteJson(Utf8JsonWriter writer, Object value, JsonSerializerOptions options);
}
