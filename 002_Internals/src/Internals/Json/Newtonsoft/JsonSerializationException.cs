/*
 * Writer-side exception carrying a message and inner cause, without path or position.
 */
using System;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft;

internal class JsonSerializationException : JsonWriterException
{
    public JsonSerializationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
