using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Internals.Collections.Generic.Extensions;

namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>
	/// Defines read-only properties that are returned from <see cref="HttpResponseMessage.Headers">HTTP response messages</see>.
	/// </summary>
	public class HttpResponseHeaders : HttpRequestHeaders, IDictionary<string, string>
	{
		#region Private Fields

		/// <summary>
		/// Holds the same dictionary passed to the base class, so changes made here are seen
		/// through the read-only base view.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly IDictionary<string, IEnumerable<string>> _headers;

		#endregion

		#region Private Constructors

		/// <summary>
		/// Used for EmptyReadOnly. Writes through _headers then fail, because the wrapped
		/// dictionary is read-only.
		/// </summary>
		private HttpResponseHeaders(ReadOnlyDictionary<string, IEnumerable<string>> headers) : base(headers)
			=> _headers = headers;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseHeaders" /> class.
		/// </summary>
		/// <param name="headers">
		///     An acceptable dictionary to add the headers to.
		/// </param>
		public HttpResponseHeaders(Dictionary<string, IEnumerable<string>> headers) :
			base(headers)
			=> _headers = headers;

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpResponseHeaders" /> class.
		/// </summary>
		public HttpResponseHeaders() :
			this(new Dictionary<string, IEnumerable<string>>())
		{
		}

		#endregion

		#region Public Static Properties

		/// <summary>
		/// Gets a read-only <see cref="HttpResponseHeaders"/> instance with no entries.
		/// </summary>
		public static HttpResponseHeaders EmptyReadOnly { get; } = new HttpResponseHeaders(HttpConstants.EmptyReadOnlyDictionary);

		/// <summary>
		/// Gets an empty <see cref="HttpResponseHeaders"/> instance.
		/// </summary>
		/// <value>The empty HTTP response headers.</value>
		public static HttpResponseHeaders Empty => new HttpResponseHeaders();

		#endregion

		#region Explicit Public Indexers

		string IDictionary<string, string>.this[string key]
		{
			// The getter returns only the first value, while the public string indexer joins all
			// values with ", ".
			get => GetFirstValue(key);
			// The setter appends and never replaces, so assigning to an existing key adds the new
			// values to the old ones.
			set => Add(key, value);
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		ICollection<string> IDictionary<string, string>.Keys => _headers.Keys;

		/// <summary>
		/// Reuses Values when it already is a collection and copies it into a list otherwise.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		ICollection<string> IDictionary<string, string>.Values => Values as ICollection<string> ?? new List<string>(Values);

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether the dictionary is read-only.
		/// </summary>
		/// <value><c>true</c> if the dictionary is read-only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly => _headers.IsReadOnly;

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a new header to the collection.
		/// </summary>
		/// <param name="key">
		///     A header's key.
		/// </param>
		/// <param name="value">
		///     A header's value. Multiple header values may be added, separated with a comma and space (see <see cref="HttpRequestHeaders.SplitHeaderValue"/>).
		/// </param>
		public void Add(string key, string value)
		{
			// Splitting happens first, so a null or empty value throws before the dictionary is
			// touched.
			var splitHeaderValue = SplitHeaderValue(value);
			
			if (_headers.TryGetValue(key, out var headerValue))
			{
				// If an existing entry holds null, the new values take its place instead of being
				// concatenated.
				_headers[key] = (headerValue?.Concat(splitHeaderValue)) ?? splitHeaderValue;
			}
			else
			{
				_headers.Add(key, splitHeaderValue);
			}
		}

		void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
			=> Add(item.Key, item.Value);

		/// <summary>
		/// Clears all request headers.
		/// </summary>
		public void Clear() => _headers.Clear();

		/// <summary>
		/// Determines whether the collection contains a specific value.
		/// </summary>
		/// <param name="item">The key-value pair to locate in the collection.</param>
		/// <returns>
		/// <c>true</c> if <paramref name="item"/> is found in the collection; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(KeyValuePair<string, string> item)
		{
			// A match needs one exact stored value. "a, b" does not match when "a" and "b" are
			// stored separately.
			if (_headers.TryGetValue(item.Key, out var value) && value != null)
			{
				return value.Contains(item.Value);
			}

			return false;
		}

		/// <summary>
		/// Copies the elements of the collection to an array, starting at a particular
		/// array index.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional array that is the destination of the elements
		/// copied from collection. The array must have zero-based indexing.
		/// </param>
		/// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			// The headers are flattened to string pairs first, so the array must have room for
			// that flattened count from arrayIndex on.
			var headers = ToCollection();

			headers.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes a header for the given key.
		/// </summary>
		/// <param name="key">
		///     A header's name.
		/// </param>
		/// <returns>
		///     <c>true</c> if the element is successfully removed; otherwise, <c>false</c>.
		///     This method also returns <c>false</c>
		///     if the key was not found in the original dictionary.
		/// </returns>
		public bool Remove(string key) => _headers.Remove(key);

		/// <summary>
		/// Removes the first occurrence of a specific value from the collection.
		/// </summary>
		/// <param name="item">The key-value pair to remove from the collection.</param>
		/// <returns>
		/// <c>true</c> if <paramref name="item"/> was successfully removed from the
		/// collection; otherwise, <c>false</c>. This method also returns
		/// <c>false</c> if <paramref name="item"/> is not found in the
		/// original collection.
		/// </returns>
		public bool Remove(KeyValuePair<string, string> item)
		{
			var key = item.Key;

			if (_headers.TryGetValue(key, out var value) && value != null)
			{
				var itemValue = item.Value;

				// The whole item value must equal one stored value before anything is removed, yet
				// the removal uses its split parts.
				if (value.Contains(itemValue))
				{
					var exceptValue = value.Except(SplitHeaderValue(itemValue));

					// When no value is left, the key itself is removed, so no key stays mapped to
					// an empty list.
					if (exceptValue.Any())
					{
						// Except is lazy and also drops duplicates among the remaining values.
						_headers[key] = exceptValue;
					}
					else
					{
						return _headers.Remove(key);
					}

					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
