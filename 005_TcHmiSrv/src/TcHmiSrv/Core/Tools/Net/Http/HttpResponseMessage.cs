using System;
using System.Collections.Generic;
using System.Linq;
using TcHmiSrv.Core;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>
	/// Represents an HTTP response message.
	/// </summary>
	public class HttpResponseMessage : HttpMessage<HttpResponseHeaders>
	{
		#region Private Fields

		/// <summary>
		/// Used only by ToString to render the body as text.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly System.Text.Encoding s_defaultEncoding = HttpProtocol.DefaultEncoding;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="headers">
		///     A referenced HTTP response's headers.
		/// </param>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		/// <param name="next">
		///     An optional HTTP response's next.
		/// </param>
		public HttpResponseMessage(HttpStatus status, HttpResponseHeaders headers, byte[] body, Value next) :
			base(headers, body, next) => Status = status ?? throw new ArgumentNullException(nameof(status));

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="headers">
		///     A referenced HTTP response's headers.
		/// </param>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		public HttpResponseMessage(HttpStatus status, HttpResponseHeaders headers, byte[] body) :
			this(status, headers, body, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="headers">
		///     A referenced HTTP response's headers.
		/// </param>
		/// <param name="next">
		///     An optional HTTP response's next.
		/// </param>
		public HttpResponseMessage(HttpStatus status, HttpResponseHeaders headers, Value next) :
			this(status, headers, null, next)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		/// <param name="next">
		///     An optional HTTP response's next.
		/// </param>
		public HttpResponseMessage(HttpStatus status, byte[] body, Value next) :
			this(status, HttpResponseHeaders.Empty, body, next)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="headers">
		///     A referenced HTTP response's headers.
		/// </param>
		public HttpResponseMessage(HttpStatus status, HttpResponseHeaders headers) :
			this(status, headers, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		public HttpResponseMessage(HttpStatus status, byte[] body) :
			this(status, HttpResponseHeaders.Empty, body, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		/// <param name="next">
		///     An optional HTTP response's next.
		/// </param>
		public HttpResponseMessage(HttpStatus status, Value next) :
			this(status, HttpResponseHeaders.Empty, null, next)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		/// <param name="next">
		///     An optional HTTP response's next.
		/// </param>
		public HttpResponseMessage(byte[] body, Value next) :
			this(HttpStatus.None, HttpResponseHeaders.Empty, body, next)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="status">
		///     An optional HTTP response's status.
		/// </param>
		public HttpResponseMessage(HttpStatus status) :
			this(status, HttpResponseHeaders.Empty, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseMessage" /> class.
		/// </summary>
		/// <param name="body">
		///     An optional HTTP response's body.
		/// </param>
		public HttpResponseMessage(byte[] body) :
			this(body, null)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a boolean value indicating whether the HTTP response message has a status.
		/// </summary>
		public bool HasStatus => Status != HttpStatus.None;

		/// <summary>
		/// Gets the status of the HTTP response message.
		/// </summary>
		public HttpStatus Status { get; }

		#endregion

		#region Public Static Operators

		/// <summary>Converts the specified <see cref="HttpResponseMessage" /> object to a <see cref="Value" /> object.</summary>
		/// <param name="message">The HTTP response message to convert.</param>
		public static implicit operator Value(HttpResponseMessage message) => message?.ToValue();

		#endregion

		#region Public Methods

		/// <summary>Converts the current <see cref="HttpResponseMessage" /> object to a <see cref="Value" /> object.</summary>
		/// <returns>An <see cref="Value" /> object.</returns>
		public Value ToValue()
		{
			// Only the parts that are set are written, so a body-only response has neither a
			// "status" nor a "headers" entry.
			var value = new Value();

			if (HasStatus)
			{
				// Status is sent as its status line, for example "HTTP/1.1 404 Not Found".
				value.Add("status", Status.ToString());
			}

			var headers = Headers;

			var headerCount = headers.Count;

			if (headerCount > 0)
			{
				// Headers are written as a vector of one-entry maps, the same shape
				// ParseRequestHeaders reads.
				var headersValue = new Value { Capacity = headerCount };

				// Each pair from ToCollection becomes its own entry, so a header's values may be
				// split across several maps.
				foreach (var header in headers.ToCollection())
				{
					headersValue.Add(new Value
					{
						{ header.Key, header.Value }
					});
				}

				value.Add("headers", headersValue);
			}

			if (HasBody)
			{
				value.Add("body", RetrieveBody());
			}

			var next = Next;

			if (next != null)
			{
				value.Add("next", next);
			}

			return value;
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="HttpResponseMessage"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="HttpResponseMessage"/>.
		/// </returns>
		public override string ToString()
		{
			var sections = new List<string>();

			if (HasStatus)
			{
				sections.Add(Status.ToString());
			}

			var headers = Headers;

			// Headers is not checked for null here or in ToValue, so these methods rely on the
			// constructors having been given headers.
			if (headers.Count > 0)
			{
				sections.Add(headers.ToString());
			}

			// The empty entry puts a blank line between the head and the body once the sections
			// are joined with CRLF.
			if (sections.Any())
			{
				sections.Add(string.Empty);
			}

			if (HasBody)
			{
				sections.Add(s_defaultEncoding.GetString(RetrieveBody()));
			}

			return string.Join("\r\n", sections);
		}

		#endregion
	}
}
