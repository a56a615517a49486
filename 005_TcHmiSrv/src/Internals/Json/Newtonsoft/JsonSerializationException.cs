/*
 * A sealed JsonWriterException built from just a message and an inner exception.
 */
using System;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft
{
    internal sealed class JsonSerializationException : JsonWriterException
    {
        public JsonSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
