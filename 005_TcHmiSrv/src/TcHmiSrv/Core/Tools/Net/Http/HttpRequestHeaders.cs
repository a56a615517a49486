using System;
using System.Collections.Generic;
using System.Linq;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Collections;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>
	/// Defines properties that are used to send the HTTP request message's headers.
	/// </summary>
	public class HttpRequestHeaders : MultiValueReadOnlyDictionary<string, string>
	{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpRequestHeaders" /> class.
		/// </summary>
		/// <param name="requestHeaders">
		///     The dictionary to read the headers from.
		/// </param>
		public HttpRequestHeaders(IReadOnlyDictionary<string, IEnumerable<string>> requestHeaders) :
			base(requestHeaders)
		{
		}

		#endregion

		#region Public Indexers

		/// <summary>
		/// Gets the header with the specified <paramref name="key" />.
		/// </summary>
		/// <param name="key">
		///     A header's name.
		/// </param>
		/// <returns>
		///     The header's values, joined into a single string.
		/// </returns>
		public new string this[string key] => string.Join(ValueValueSeparator, GetAllValues(key));

		#endregion

		#region Protected Methods

		/// <summary>Splits a given header's value into a string array.</summary>
		/// <param name="value">A header's value.</param>
		/// <returns>An array of header values.</returns>
		protected static string[] SplitHeaderValue(string value)
		{
			// Rejects null or empty input, so every caller gets at least one entry back unless the
			// value holds only separators.
			ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(value, nameof(value));

			// Both ", " and "," are separators and empty entries are dropped, so "a, b,c" gives {
			// "a", "b", "c" } and "a,,b" gives { "a", "b" }.
			return value.Split(s_headerValueSeparators, StringSplitOptions.RemoveEmptyEntries);
		}

		#endregion

		#region Public Methods

		/// <summary>Parses a <see cref="Value"/> into an <see cref="HttpRequestHeaders"/> object.</summary>
		/// <param name="requestHeaders">A <see cref="Value"/> object that is supposed to be one or more HTTP request headers.</param>
		/// <returns>An <see cref="HttpRequestHeaders"/> object.</returns>
		public static HttpRequestHeaders ParseRequestHeaders(IEnumerable<Value> requestHeaders)
		{
			ArgumentNullExceptionExtensions.ThrowIfNull(requestHeaders, nameof(requestHeaders));

			// Collects every value per header name in the order met; repeated names are merged
			// rather than overwritten.
			var collection = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);

			foreach (var requestHeader in requestHeaders)
			{
				// Each element must be a one-entry map or struct of the form { name: "value" };
				// anything else fails the whole parse with ArgumentException.
				if (requestHeader is null)
				{
					throw new ArgumentException($"An HTTP request header must not be null.", nameof(requestHeaders));
				}

				var headerType = requestHeader.Type;

				if (headerType != ValueType.Map && headerType != ValueType.Struct)
				{
					throw new ArgumentException($"An HTTP request header must be of type '{ValueType.Map}' or '{ValueType.Struct}' instead of '{headerType}'.", nameof(requestHeaders));
				}

				if (requestHeader.Count != 1)
				{
					throw new ArgumentException($"An HTTP request header must contain exactly one element.", nameof(requestHeaders));
				}

				var keyValuePair = requestHeader.First<KeyValuePair<string, Value>>();

				var key = keyValuePair.Key;

				// A null header value is rejected here, before SplitHeaderValue would reject it
				// with a less specific message.
				var value = keyValuePair.Value ?? throw new ArgumentException($"Value of HTTP request header '{key}' cannot be null.", nameof(requestHeaders));

				var valueType = value.Type;

				if (valueType != ValueType.String)
				{
					throw new ArgumentException($"Value of HTTP request header '{key}' must be of type '{ValueType.String}' instead of '{valueType}'.", nameof(requestHeaders));
				}

				// An empty string value throws inside SplitHeaderValue, so an empty header value
				// is never accepted.
				var splitHeaderValue = SplitHeaderValue((string)value);

				// A duplicate header name appends its values lazily, so two "Accept" entries "a"
				// and "b, c" yield "a", "b", "c".
				if (collection.TryGetValue(key, out IEnumerable<string> headerValue))
				{
					collection[key] = headerValue.Concat(splitHeaderValue);
				}
				else
				{
					collection.Add(key, splitHeaderValue);
				}
			}

			return new HttpRequestHeaders(collection);
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="HttpRequestHeaders"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="string"/> that represents the current <see cref="HttpRequestHeaders"/>.
		/// </returns>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();

			// The cast selects the multi-value enumeration, so each header is seen with all of its
			// values.
			foreach (var item in (IEnumerable<KeyValuePair<string, IEnumerable<string>>>)this)
			{
				var value = item.Value;

				if (value != null)
				{
					var key = item.Key;

					// Set-Cookie values are written one line each and never comma-joined, because
					// a cookie value may itself contain commas.
					if (string.Equals(key, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
					{
						foreach (var v in value)
						{
							sb.Append(key + KeyValueSeparator + v + "\r\n");
						}
					}
					else
					{
						// Other headers become one line, for example "Accept: a, b" followed by
						// CRLF.
						sb.Append(key + KeyValueSeparator + string.Join(ValueValueSeparator, value) + "\r\n");
					}
				}
			}

			return sb.ToString();
		}

		#endregion

		#region Private Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private const string KeyValueSeparator = ": ";

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private const string ValueValueSeparator = ", ";

		/// <summary>
		/// The longer ", " comes first so the space after a comma is consumed with it and not left
		/// at the start of the next value.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly string[] s_headerValueSeparators = new string[] { ", ", @"," };

		#endregion
	}
}
