/*
 * Describes an error by code, message, reason, domain and position, and can nest further errors in
 * _errors.
 */
using System.Collections.Generic;

namespace TcHmiExtensionContainer.Interop.Communication.Data
{
	internal struct ErrorData
	{
		public int _code;
		public string _message;
		public string _reason;
		public string _domain;
		public string _position;
		public IEnumerable<ErrorData> _errors;
	}
}
