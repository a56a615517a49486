/*
 * Wraps a command record: a type and method pair, an optional domain, an argument map and an
 * optional return value, all in one CommandData struct kept in a mutable field so UpdateArguments
 * and the ReturnValue setter change it in place. Reads of Arguments and ReturnValue rebuild
 * ClientTypedValue wrappers from the stored TypedValueData each time, so editing a returned
 * dictionary never writes back; changes must go through UpdateArguments or the setter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientCommand
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommandData _commandData;

        public ClientCommand(string type, string method, IDictionary<string, ClientTypedValue> arguments = null)
        {
            type.ThrowIfNullOrEmpty("type");
            method.ThrowIfNullOrEmpty("method");

            _commandData = new CommandData()
            {
                _type = type,
                _method = method
            };

            if (arguments != null)
            {
                // Each value is unwrapped to its TypedValueData; a null value throws
                // ArgumentNullException named after its key, so no command is built with a null
                // argument.
                var dictionary = new Dictionary<string, TypedValueData>(arguments.Count);

                foreach (var argument in arguments)
                {
                    var value = argument.Value ?? throw new ArgumentNullException(argument.Key);

                    dictionary.Add(argument.Key, value.TypedValueData);
                }

                _commandData._arguments = dictionary;
            }
        }

        /// <summary>
        /// Takes the record as is, without the public constructor's checks; being a struct it is
        /// copied, so later changes here do not reach the source.
        /// </summary>
        internal ClientCommand(CommandData data)
        {
            _commandData = data;
        }

        internal CommandData CommandData => _commandData;

        public string Type => _commandData._type;

        public string Method => _commandData._method;

        public string Domain => _commandData._domain;

        public IDictionary<string, ClientTypedValue> Arguments
        {
            get
            {
                var data_arguments = _commandData._arguments;
                if (data_arguments == null)
                    return null;

                var arguments = new Dictionary<string, ClientTypedValue>(data_arguments.Count);

                foreach (var argument in data_arguments)
                    arguments.Add(argument.Key, new ClientTypedValue(argument.Value));

                return arguments;
            }
        }

        public ClientTypedValue ReturnValue
        {
            get
            {
                var data_returnValue = _commandData._returnValue;
                if (!data_returnValue.HasValue)
                    return null;

                return new ClientTypedValue(data_returnValue.Value);
            }
            set
            {
                if (value == null)
                    _commandData._returnValue = null;
                else
                    _commandData._returnValue = value.TypedValueData;
            }
        }

        public const string ParameterNameHost = "host";

        public const string ParameterNameContext = "context";

        /// <summary>
        /// Replaces the whole map. Null clears it; otherwise a new map is built that skips any key
        /// equal to "context" under ordinal comparison. For example, {"a": x, "context": y} stores
        /// only "a". A null value throws before anything is stored, so the old map stays in place.
        /// </summary>
        public void UpdateArguments(IDictionary<string, ClientTypedValue> arguments)
        {
            if (arguments == null)
            {
                _commandData._arguments = null;
            }
            else
            {
                var data_arguments = new Dictionary<string, TypedValueData>();

                foreach (var argument in arguments)
                {
                    var name = argument.Key;
                    if (String.Equals(name, ClientCommand.ParameterNameContext))
                        continue;

                    var value = argument.Value ?? throw new ArgumentNullException(name);

                    data_arguments.Add(name, value.TypedValueData);
                }

                _commandData._arguments = data_arguments;
            }
        }

        public override String ToString() => $"{Type}.{Method}";
    }
}
