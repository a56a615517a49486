using System;
using System.Collections.Generic;
using System.Linq;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>
	/// Represents an HTTP request message.
	/// </summary>
	public class HttpRequestMessage : HttpMessage<HttpRequestHeaders>
	{
		#region Private Fields

		/// <summary>
		/// Used only by ToString to render the body as text.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly System.Text.Encoding s_defaultEncoding = HttpProtocol.DefaultEncoding;

		/// <summary>
		/// Maps a requested CLR type to the Value type a property must carry. Types not listed,
		/// such as long or bool, skip this check and rely on their converter alone.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly IDictionary<Type, ValueType> s_expectedTypes = new Dictionary<Type, ValueType>
		{
			{ typeof(int), ValueType.Int32 },
			{ typeof(string), ValueType.String },
			{ typeof(IEnumerable<Value>), ValueType.Vector },
			{ typeof(byte[]), ValueType.Binary }
		};

		/// <summary>
		/// Shared empty instance used when the "headers" property is absent, so Headers is not null
		/// for a message parsed from a Value.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly HttpRequestHeaders s_emptyHeaders = new HttpRequestHeaders(HttpConstants.EmptyReadOnlyDictionary);

		#endregion

		#region Private Constructors

		private HttpRequestMessage(long id, HttpRequest request, HttpRequestHeaders headers, byte[] body, Value next, bool canceled) : base(headers, body, next)
		{
			Id = id;
			Request = request;
			Canceled = canceled;
		}

		#endregion

		#region Public Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="HttpRequestMessage" /> class.
		/// </summary>
		/// <param name="value">Data structure of the HTTP request message.</param>
		public HttpRequestMessage(Value value) :
			this(ParseProperty<long>(value, "id", ConvertToInt64),
				ParseProperty<string, HttpRequest>(value, "request", ConvertToString, HttpRequest.ParseRequest),
				ParseProperty<IEnumerable<Value>, HttpRequestHeaders>(value, "headers", ConvertToEnumerable, HttpRequestHeaders.ParseRequestHeaders) ?? s_emptyHeaders, // A value set to null, empty string or an empty array/vector is interpreted as flag that no headers have been set.
				ParseProperty<byte[]>(value, "body", ConvertToBytes),
				ParseProperty(value, "next"),
				ParseProperty<bool>(value, "canceled", ConvertToBoolean))
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Identifies the request with the client making the request.
		/// </summary>
		public long Id { get; }

		/// <summary>
		/// Gets the request of the HTTP request message.
		/// </summary>
		public HttpRequest Request { get; }

		/// <summary>
		/// Gets a value indicating whether the request was canceled.
		/// </summary>
		public bool Canceled { get; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Identity step, used where no parsing or conversion is wanted.
		/// </summary>
		private static TResult ConvertToResult<TResult>(TResult result) => result;

		/// <summary>
		/// Throws ArgumentNullException for null and ArgumentException when the Value type differs
		/// from the one required.
		/// </summary>
		private static void ValidateValue(Value value, ValueType type)
		{
			ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

			var valueType = value.Type;

			if (valueType != type)
			{
				throw new ArgumentException(
					$"Value must be of type '{type}' instead of '{valueType}'.",
					nameof(value));
			}
		}

		private static long ConvertToInt64(Value value)
		{
			ValidateValue(value, ValueType.Int64);

			return (long)value;
		}

		private static string ConvertToString(Value value)
		{
			ValidateValue(value, ValueType.String);

			return (string)value;
		}

		/// <summary>
		/// The Value is itself enumerable, so a vector is returned as it is.
		/// </summary>
		private static IEnumerable<Value> ConvertToEnumerable(Value value)
		{
			ValidateValue(value, ValueType.Vector);

			return value; // Let `value' be the result, because no converting is needed.
		}

		private static byte[] ConvertToBytes(Value value)
		{
			ValidateValue(value, ValueType.Binary);

			return (byte[])value;
		}

		private static bool ConvertToBoolean(Value value)
		{
			ValidateValue(value, ValueType.Bool);

			return (bool)value;
		}

		/// <summary>
		/// Returns default(TResult) when the property is missing, so an absent "id" gives 0, an
		/// absent "canceled" gives false, and an absent "request", "body" or "next" gives null. A
		/// property that is present but has the wrong type throws instead.
		/// </summary>
		private static TResult ParseProperty<T, TResult>(Value value, string propertyName, Converter<Value, T> converter, Func<T, TResult> parser)
		{
			ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

			var type = value.Type;

			if (type != ValueType.Map && type != ValueType.Struct)
			{
				throw new ArgumentException(
					$"Value must be of type '{ValueType.Map}' or '{ValueType.Struct}' instead of '{type}'.",
					nameof(value));
			}

			ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(propertyName, nameof(propertyName));

			ArgumentNullExceptionExtensions.ThrowIfNull(converter, nameof(converter));

			ArgumentNullExceptionExtensions.ThrowIfNull(parser, nameof(parser));

			// The lookup uses the property name exactly as given to TryGetValue.
			if (value.TryGetValue(propertyName, out Value result))
			{
				var resultType = result.Type;

				// A vector property set to null or an empty string counts as not set.
				if (typeof(T) == typeof(IEnumerable<Value>) && (resultType == ValueType.Null || (resultType == ValueType.String && string.IsNullOrEmpty((string)result))))
				{
					return default;
				}

				// A type check from s_expectedTypes runs before the converter, so a mismatch is
				// reported with the property name.
				if (s_expectedTypes.TryGetValue(typeof(T), out ValueType expectedResultType))
				{
					if (expectedResultType != resultType)
					{
						throw new ArgumentException($"Property '{propertyName}' must be of type '{expectedResultType}' instead of '{resultType}'.", nameof(value));
					}
				}

				return parser(converter(result));
			}

			return default;
		}

		private static TResult ParseProperty<TResult>(Value value, string propertyName, Converter<Value, TResult> converter) => ParseProperty(value, propertyName, converter, ConvertToResult);

		private static Value ParseProperty(Value value, string propertyName) => ParseProperty<Value, Value>(value, propertyName, ConvertToResult, ConvertToResult);

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="HttpRequestMessage"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="HttpRequestMessage"/>.
		/// </returns>
		public override string ToString()
		{
			var sections = new List<string>();

			// Sections are request line, headers, an empty entry, then the body. Joining with CRLF
			// gives the blank line between head and body.
			if (Request != null)
			{
				sections.Add(Request.ToString());
			}

			var headers = Headers;

			if (headers != null && headers.Count > 0)
			{
				sections.Add(headers.ToString());
			}

			// The empty entry is added only when something precedes the body, so a body-only
			// message has no leading blank line.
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
