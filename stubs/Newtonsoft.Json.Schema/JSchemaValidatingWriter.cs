// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// Collects the JSON value written to it, validates it against Schema once it is complete and
    /// only then writes it to the given writer, so an invalid value produces no text. Each error
    /// is reported to ValidationEventHandler, or thrown when no handler is set.
    /// </summary>
    public class JSchemaValidatingWriter : JTokenWriter
    {
        #region Fields

        private readonly JsonWriter _writer;
        private bool _completed;

        #endregion

        #region Constructors

        public JSchemaValidatingWriter(JsonWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        #endregion

        #region Properties

        public JSchema Schema { get; set; }

        public event SchemaValidationEventHandler ValidationEventHandler;

        #endregion

        #region Methods

        private void Complete()
        {
            JToken token = Token;
            if (_completed || token is null)
            {
                return;
            }
            _completed = true;
            if (Schema is not null)
            {
                SchemaValidator.Validate(Schema, ParseRawValues(token), this, ValidationEventHandler);
            }
            token.WriteTo(_writer);
        }

        /// <summary>
        /// Raw JSON (WriteRawValue) is written out as given, but validated as the value it holds.
        /// </summary>
        private static JToken ParseRawValues(JToken token)
        {
            if (token is JRaw raw)
            {
                return JToken.Parse((string)raw.Value);
            }
            if (token is JContainer container && container.Descendants().OfType<JRaw>().Any())
            {
                token = token.DeepClone();
                foreach (JRaw item in ((JContainer)token).Descendants().OfType<JRaw>().ToList())
                {
                    item.Replace(JToken.Parse((string)item.Value));
                }
            }
            return token;
        }

        protected override void WriteEnd(JsonToken token)
        {
            base.WriteEnd(token);
            // The outermost object or array is closed: the value is complete.
            if (Top == 0)
            {
                Complete();
            }
        }

        public override void Flush()
        {
            base.Flush();
            _writer.Flush();
        }

        /// <summary>
        /// A single value written outside any object or array is complete once it is written.
        /// </summary>
        public override void Close()
        {
            if (WriteState == WriteState.Start)
            {
                Complete();
            }
            base.Close();
            if (CloseOutput)
            {
                _writer.Close();
            }
        }

        #endregion
    }
}
