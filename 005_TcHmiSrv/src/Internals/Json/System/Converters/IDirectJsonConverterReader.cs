/*
 * Typed reading contract. Because TRead is covariant, a reader of a derived type can stand in for
 * one of its base type.
 */
using System.Text.Json;

namespace Internals.Json.System.Converters;

internal interface IDirectJsonConverterReader<out TRead>
{
    TRead ReadJsonGeneric(ref Utf8JsonReader reader, JsonSerializerOptions options);
}
