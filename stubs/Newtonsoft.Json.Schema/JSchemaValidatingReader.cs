// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// Reads the whole JSON value from the given reader, validates it against Schema and then
    /// serves its tokens, so no token of an invalid value reaches the caller. Each error is
    /// reported to ValidationEventHandler, or thrown when no handler is set.
    /// </summary>
    public class JSchemaValidatingReader : JsonReader, IJsonLineInfo
    {
        #region Fields

        private readonly JsonReader _reader;
        private JTokenReader _tokenReader;

        #endregion

        #region Constructors

        public JSchemaValidatingReader(JsonReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            // Values are handed on as the given reader parsed them, and read back the same way.
            DateParseHandling = reader.DateParseHandling;
            DateTimeZoneHandling = reader.DateTimeZoneHandling;
            DateFormatString = reader.DateFormatString;
            FloatParseHandling = reader.FloatParseHandling;
            Culture = reader.Culture;
            MaxDepth = reader.MaxDepth;
        }

        #endregion

        #region Properties

        public JSchema Schema { get; set; }

        public event SchemaValidationEventHandler ValidationEventHandler;

        int IJsonLineInfo.LineNumber => (_tokenReader as IJsonLineInfo)?.LineNumber ?? 0;

        int IJsonLineInfo.LinePosition => (_tokenReader as IJsonLineInfo)?.LinePosition ?? 0;

        #endregion

        #region Methods

        public override bool Read()
        {
            if (_tokenReader is null)
            {
                JToken token = JToken.ReadFrom(_reader, new JsonLoadSettings { LineInfoHandling = LineInfoHandling.Load });
                if (Schema is not null)
                {
                    SchemaValidator.Validate(Schema, token, this, ValidationEventHandler);
                }
                _tokenReader = new JTokenReader(token);
            }
            if (!_tokenReader.Read())
            {
                return false;
            }
            SetToken(_tokenReader.TokenType, _tokenReader.Value);
            return true;
        }

        bool IJsonLineInfo.HasLineInfo() => (_tokenReader as IJsonLineInfo)?.HasLineInfo() ?? false;

        public override void Close()
        {
            base.Close();
            if (CloseInput)
            {
                _reader.Close();
            }
        }

        #endregion
    }
}
