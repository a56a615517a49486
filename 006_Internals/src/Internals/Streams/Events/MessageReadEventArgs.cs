#region Using Directives
// Standard
using System;
#endregion

namespace Internals.Streams.Events
{
	/// <summary>
	/// Provides data for the <see cref="Readers.AsyncEventStreamReader.MessageRead"/> event.
	/// </summary>
	internal sealed class MessageReadEventArgs : EventArgs
	{
		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="MessageReadEventArgs"/> class.
		/// </summary>
		/// <param name="message">The read message.</param>
		public MessageReadEventArgs(string message)
		{
			// The message is passed through as is and may be null or empty.
			Message = message;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the read message.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Gets or sets a value indicating whether reading is to continue.
		/// </summary>
		public bool ContinueRead { get; set; } = true;

		#endregion
	}
}
