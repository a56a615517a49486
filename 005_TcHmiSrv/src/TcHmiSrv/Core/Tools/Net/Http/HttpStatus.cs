using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;
using Internals.Synchronization.Properties;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>
	/// Represents an HTTP response's status.
	/// </summary>
	public class HttpStatus
	{
		#region Public Static Fields

		/// <summary>
		/// Represents the default HTTP protocol version.
		/// </summary>
		public static readonly Version DefaultProtocolVersion = new Version(1, 1);

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpStatus" /> class.
		/// </summary>
		/// <param name="code">
		///     A status code.
		/// </param>
		/// <param name="message">
		///     An status-code message.
		/// </param>
		/// <param name="protocolVersion">
		///     An HTTP protocol version.
		/// </param>
		public HttpStatus(HttpStatusCode code, string message, Version protocolVersion)
		{
			// An empty reason phrase is refused. The constructors that take only a code fill it in
			// through RetrieveMessage.
			ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(message, nameof(message));

			Code = code;
			Message = message;
			ProtocolVersion = protocolVersion ?? throw new ArgumentNullException(nameof(protocolVersion));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpStatus" /> class.
		/// </summary>
		/// <param name="code">
		///     A status code.
		/// </param>
		/// <param name="message">
		///     An status-code message.
		/// </param>
		public HttpStatus(HttpStatusCode code, string message) :
			this(code, message, DefaultProtocolVersion)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpStatus" /> class.
		/// </summary>
		/// <param name="code">
		///     A status code.
		/// </param>
		/// <param name="protocolVersion">
		///     An HTTP protocol version.
		/// </param>
		public HttpStatus(HttpStatusCode code, Version protocolVersion) :
			this(code, RetrieveMessage(code), protocolVersion)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpStatus" /> class.
		/// </summary>
		/// <param name="code">
		///     A status code.
		/// </param>
		public HttpStatus(HttpStatusCode code) :
			this(code, RetrieveMessage(code), DefaultProtocolVersion)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets an empty HTTP status.
		/// </summary>
		/// <value>Keyword indicating no HTTP status exists.</value>
		public static HttpStatus None { get; } = (HttpStatus)HttpStatusCode.OK;

		/// <summary>
		/// Gets the status code.
		/// </summary>
		/// <value>The status-code code.</value>
		public HttpStatusCode Code { get; }

		/// <summary>
		/// Gets the status-code message.
		/// </summary>
		/// <value>The status-code message.</value>
		public string Message { get; }

		/// <summary>
		/// Gets the HTTP protocol version.
		/// </summary>
		/// <value>The HTTP protocol version.</value>
		public Version ProtocolVersion { get; }

		#endregion

		#region Public Static Operators

		/// <summary>Converts (Implicit) the specified status to an HTTP status-code value.</summary>
		/// <param name="status">The status to convert.</param>
		/// <returns>The HTTP status-code value of the <paramref name="status" /> parameter.</returns>
		public static implicit operator HttpStatusCode(HttpStatus status) => status?.Code ?? 0;

		/// <summary>Converts (Implicit) the specified HTTP status-code value to a status.</summary>
		/// <param name="code">The HTTP status-code value to convert.</param>
		/// <returns>The status instance of the <paramref name="code" />.</returns>
		public static implicit operator HttpStatus(HttpStatusCode code) => new HttpStatus(code);

		#endregion

		#region Public Static Methods

		/// <summary>Retrieves a message for an HTTP status-code value.</summary>
		/// <param name="code">The HTTP status-code value for which to retrieve a message.</param>
		/// <returns>The status-code message.</returns>
		/// <remarks>
		/// RFC 2616, 10. Status Code Definitions (http://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html). 
		/// </remarks>
		public static string RetrieveMessage(HttpStatusCode code)
		{
			// These four codes share a value with another enum name, so ToString could return a
			// name that does not produce the standard phrase. Their phrases are therefore fixed
			// here.
			switch (code)
			{
				case HttpStatusCode.Ambiguous:
					return "Multiple Choices";
				case HttpStatusCode.Moved:
					return "Moved Permanently";
				case HttpStatusCode.Found:
					return "Found";
				case HttpStatusCode.RedirectMethod:
					return "See Other";
				default:
					// For other codes a space goes before each non-lowercase character once a
					// lowercase one has been seen, so "NotFound" becomes "Not Found". An undefined
					// code prints as digits with no space added.
					var name = code.ToString();
					var valueCreated = new AutoResetProperty<bool>();
					var builder = new StringBuilder();

					foreach (var c in name)
					{
						if (char.IsLower(c))
						{
							valueCreated.SetValue(true);
						}
						else if (valueCreated)
						{
							builder.Append(' ');
						}

						builder.Append(c);
					}

					return builder.ToString();
			}
		}

		/// <summary>
		/// Converts (Implicit) the specified HTTP status to an <see cref="HttpStatusCode"/> value.
		/// </summary>
		/// <param name="status">The status to convert.</param>
		/// <returns>An <see cref="HttpStatusCode"/> value.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static HttpStatusCode ToHttpStatusCode(HttpStatus status)
			=> (HttpStatusCode)status;

		/// <summary>
		/// Converts (Explicit) the specified <see cref="HttpStatusCode"/> to an HTTP status.
		/// </summary>
		/// <param name="code">The HTTP status-code value to convert.</param>
		/// <returns>An HTTP status.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static HttpStatus FromHttpStatusCode(HttpStatusCode code)
			=> (HttpStatus)code;

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="HttpStatus"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="HttpStatus"/>.
		/// </returns>
		public override string ToString()
			=> string.Join(" ", "HTTP/" + ProtocolVersion.ToString(2), Convert.ToInt32(Code, CultureInfo.InvariantCulture), Message);

		#endregion
	}
}
