#region Using Directives
// Standard
using System;
using System.Threading.Tasks;
using System.IO;
using System.Text;

// Internals
using Internals.Streams.Events;
#endregion

namespace Internals.Streams.Readers
{
	/// <summary>
	/// Provides an <see cref="StreamReader"/> implementation with an increased complexity.
	/// Allows to automatically suspend the reading operation when a message was transmitted.
	/// </summary>
	internal class AsyncEventStreamReader : AsyncStreamReader
	{
		#region Events

		/// <summary>
		/// Notifies when a message was completely read.
		/// </summary>
		public event EventHandler<MessageReadEventArgs> MessageRead;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncEventStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="scheduler">The <see cref="TaskScheduler"/> to use.</param>
		public AsyncEventStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler)
			: base(stream, encoding, scheduler, false)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncEventStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		public AsyncEventStreamReader(Stream stream, Encoding encoding) : this(stream, encoding, TaskScheduler.Default)
		{
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		protected sealed override bool ReadCompleted(string message)
		{
			var args = new MessageReadEventArgs(message);
			MessageRead?.Invoke(this, args);

			return args.ContinueRead;
		}

		#endregion
	}
}
