/*
 * Bridges asynchronous symbol implementations to the synchronous Read and Write members of Symbol.
 * Subclasses implement ReadAsync and WriteAsync. The sealed Read and Write overrides run those
 * tasks through a JoinableTaskFactory bound to a per-instance JoinableTaskContext and block until
 * they finish. Disposing the symbol disposes that context once, and equality and hashing defer to
 * Symbol.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Threading;

namespace TcHmiSrv.Core.Tools.DynamicSymbols {
	public abstract class AsyncSymbol : Symbol, IEquatable<AsyncSymbol>, IDisposable {

		#region Context and Factory

		/// <summary>
		/// The field initializer creates this, so it exists before the constructor body builds
		/// _factory on it. This instance owns it and releases it in Dispose.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly JoinableTaskContext _context = new();

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly JoinableTaskFactory _factory;

		#endregion

		#region Asynchronous Reading and Writing

		protected internal abstract Task<Value> ReadAsync(Queue<String> elements, Context context);

		/// <summary>
		/// Blocks the caller until the task from ReadAsync completes and returns its result, and
		/// Write does the same for WriteAsync. Because both are sealed, every synchronous access
		/// goes through the factory.
		/// </summary>
		protected internal sealed override Value Read(Queue<String> elements, Context context) {
			return _factory.Run(() => ReadAsync(elements, context));
		}


		protected internal abstract Task<Value> WriteAsync(Queue<String> elements, Value value, Context context);

		protected internal sealed override Value Write(Queue<String> elements, Value value, Context context) {
			return _factory.Run(() => WriteAsync(elements, value, context));
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The two shorter overloads pass null for the write schema and the attributes they omit.
		/// </summary>
		protected AsyncSymbol(JsonSchemaValue readValue, JsonSchemaValue writeValue, IDictionary<String, Value> attributes) : base(readValue, writeValue, attributes) {
			_factory = new JoinableTaskFactory(_context);
		}

		protected AsyncSymbol(JsonSchemaValue readValue, JsonSchemaValue writeValue) : this(readValue, writeValue, null) {
		}

		protected AsyncSymbol(JsonSchemaValue readValue) : this(readValue, null, null) {
		}

		#endregion

		#region Equals

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly Object _isDisposedLock = new();

		public Boolean Equals(AsyncSymbol other) {
			return base.Equals(other);
		}

		public override Boolean Equals(Object obj) {
			return Equals(obj as AsyncSymbol);
		}

		public override Int32 GetHashCode() {
			return base.GetHashCode();
		}

		#endregion

		#region IDisposable Implementation

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Boolean _isDisposed;

		/// <summary>
		/// The lock and flag make the context disposal happen at most once across repeated or
		/// concurrent calls. When disposing is false, only the flag is set.
		/// </summary>
		protected virtual void Dispose(Boolean disposing) {
			lock (_isDisposedLock) {
				if (!_isDisposed) {
					if (disposing) {
						_context.Dispose();
					}
					_isDisposed = true;
				}
			}
		}

		public void Dispose() {
			Dispose(true);
		}

		#endregion

	}

}
