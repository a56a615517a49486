/*
 * Plain field bag for a command: its type, method and domain, named typed arguments, and an
 * optional return value.
 */
using System.Collections.Generic;

namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct CommandData
	{
		public string _type;
		public string _method;
		public string _domain;
		public IDictionary<string, TypedValueData> _arguments;
		public TypedValueData? _returnValue;
	}
}
