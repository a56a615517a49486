#region Using Directives
// Standard
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

// Internals
using Internals.Disposal;
#endregion

namespace Internals.Streams.Readers
{
	/// <summary>
	/// Provides an <see cref="AsyncBackupStreamReader{String}"/> implementation with an increased complexity.
	/// Allows to automatically suspend the reading operation when a message was transmitted.
	/// Stores the read message into a backup file on the filesystem.
	/// </summary>
	internal abstract class AsyncFileBackupStreamReader : AsyncBackupStreamReader<string>
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Encoding _encoding;

		#endregion

		#region Methods

		/// <summary>
		/// Retrieves the full path of the main file.
		/// </summary>
		/// <returns>The full file path.</returns>
		protected abstract string RetrievePath();

		/// <inheritdoc />
		protected sealed override StreamWriter CreateStreamWriter() => new StreamWriter(RetrievePath(), false, _encoding)
		{
			AutoFlush = true
		};

		/// <inheritdoc />
		protected sealed override string RetrieveName(System.IO.StreamWriter streamWriter)
		{
			if (streamWriter is null)
			{
				throw new ArgumentNullException(nameof(streamWriter));
			}

			// This is a direct cast, so a base stream that is not a FileStream throws
			// InvalidCastException here before the null check.
			var fileStream = (FileStream)(streamWriter.BaseStream);
			if (fileStream is null)
			{
				throw new InvalidOperationException($"Underlying stream of type '{typeof(FileStream)}' cannot be null.");
			}

			return fileStream.Name;
		}

		/// <inheritdoc />
		protected sealed override string RetrieveBackup(string name) => Path.ChangeExtension(name, $".backup-{Count}{Path.GetExtension(name)}");

		/// <inheritdoc />
		protected sealed override void DeleteBackup(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			File.Delete(name);
		}

		/// <inheritdoc />
		protected sealed override void CreateBackup(string name, string backup)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (string.IsNullOrEmpty(backup))
			{
				throw new ArgumentNullException(nameof(backup));
			}

			File.Move(name, backup);
		}

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncFileBackupStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="maxBackups">The maximum number of backups to store.</param>
		/// <param name="maxLength">Set to -1 for an infinite length, otherwise, this value is used as the maximum length of a file.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBackups"/> is smaller than zero or <paramref name="maxLength"/> is zero or smaller than -1.</exception>
		public AsyncFileBackupStreamReader(Stream stream, Encoding encoding, int maxBackups, int maxLength)
			: base(stream, encoding, maxBackups, maxLength)
		{
			// The encoding is kept because every rotated file is reopened with the same encoding
			// the reader decodes with.
			_encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncFileBackupStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="maxBackups">The maximum number of backups to store.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBackups"/> is smaller than zero.</exception>
		public AsyncFileBackupStreamReader(Stream stream, Encoding encoding, int maxBackups) : this(stream, encoding, maxBackups, InfiniteLenght)
		{
		}

		#endregion
	}
}
