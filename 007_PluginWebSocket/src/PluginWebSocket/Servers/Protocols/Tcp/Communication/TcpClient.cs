using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Internals.Disposal;
using Internals.Synchronization.Properties.Concurrent;
using Internals.Synchronization.Tasks.Extensions;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Base.Communication.Callbacks;
using PluginWebSocket.Servers.Protocols.Tcp.Communication.Security;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication
{
	/// <summary>
	/// Represents a TCP client.
	/// </summary>
	public class TcpClient : IDisposable, IKeepAliveProvider, IKeepAliveConfigurator
	{
		/// <summary>
		/// Represents a default integer value.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const Int32 DefaultIntegerValue = -1;

		/// <summary>
		/// Represents a microsecond in ticks.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const Int64 TicksPerMicrosecond = 10;

		/// <summary>
		/// Contains the inner client.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly System.Net.Sockets.TcpClient _client;

		/// <summary>
		/// Contains the cancellation lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Object _cancellationLock = new Object();

		/// <summary>
		/// Contains the cancellation token source.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource? _cancellationTokenSource;

		/// <summary>
		/// Contains the task that reports a faulted check alive task, if started.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task? _checkAliveFaultedTask;

		/// <summary>
		/// Contains the check alive task lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Object _checkAliveTaskLock = new Object();

		/// <summary>
		/// Contains the task to check if connection is alive, if started.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task? _checkAliveTask;

		/// <summary>
		/// Contains a value indicating whether the disposal has started.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _disposeStarted;

		/// <summary>
		/// Contains a flag indicating whether the connection is disposed.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AdvancedThreadSafeProperty<Boolean> _isDisposed = new AdvancedThreadSafeProperty<Boolean>(false);

		/// <summary>
		/// Contains a flag indicating any connection is present.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _isConnected;

		/// <summary>
		/// Contains a flag indicating the connection is alive.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _isAlive = true;

		/// <summary>
		/// Contains the read lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Object _readerLock = new Object();

		/// <summary>
		/// Contains the send event.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AutoResetEvent _sendEvent = new AutoResetEvent(false);

		/// <summary>
		/// Contains the write lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Object _writerLock = new Object();

		/// <summary>
		/// Contains the keep-alive wait time.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TimeSpan _keepAliveTime = WebSocketConstants.DefaultKeepAliveTime;

		/// <summary>
		/// Contains the reader.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly StreamReader _reader;

		/// <summary>
		/// Contains the writer.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly StreamWriter _writer;

		/// <summary>
		/// Gets or sets the TCP keep-alive interval.
		/// </summary>
		/// <value>The TCP keep-alive interval.</value>
		public TimeSpan KeepAliveInterval { get; set; } = WebSocket.DefaultKeepAliveInterval;

		/// <summary>
		/// Constructs a TCP client.
		/// </summary>
		/// <param name="client">The TCP client as inner client.</param>
		/// <param name="configuration">The SSL configuration.</param>
		/// <param name="secure">The connection security.</param>
		/// <exception cref="ArgumentException"><paramref name="client"/> is not connected to a remote host.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="client"/> is <see langword="null"/> or <paramref name="secure"/> is <see langword="true"/>, but <paramref name="configuration"/> is <see langword="null"/>.</exception>
		private TcpClient(System.Net.Sockets.TcpClient client, SslConfiguration? configuration, Boolean secure)
		{
			// Check if the client is not null.
			_client = client ?? throw new ArgumentNullException(nameof(client));

			// Check if the client is connected.
			if (!(Connected)) throw new ArgumentException("The specified TCP client is not connected to a remote host.", nameof(client));

			// Get the network stream.
			NetworkStream networkStream = _client.GetStream();

			// Check if the network stream is not secured.
			if (configuration is null)
			{
				// Check if the connection is secure.
				if (secure) throw new ArgumentNullException(nameof(configuration));

				// Assign the network stream to the network stream.
				NetworkStream = networkStream;
			}
			// The network stream is secured.
			else
			{
				// Construct an SSL stream.
				SslStream sslStream = new SslStream(networkStream, false, configuration.UserCertificateValidationCallback, configuration.UserCertificateSelectionCallback, configuration.EncryptionPolicy);

				// Authenticate the server with the SSL stream.
				sslStream.AuthenticateAsServer(configuration.ServerCertificate, configuration.ClientCertificateRequired, configuration.EnabledSslProtocols, configuration.CheckCertificateRevocation);

				// Assign the SSL stream to the network stream.
				NetworkStream = sslStream;
			}

			// Construct the reader.
			_reader = new StreamReader(NetworkStream);

			// Construct the writer.
			_writer = new StreamWriter(NetworkStream);
		}

		/// <summary>
		/// Constructs a TCP client.
		/// </summary>
		/// <param name="client">The TCP client as inner client.</param>
		/// <param name="configuration">The SSL configuration.</param>
		/// <exception cref="ArgumentException"><paramref name="client"/> is not connected to a remote host.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="client"/> is <see langword="null"/> or <paramref name="configuration"/> is <see langword="null"/>.</exception>
		public TcpClient(System.Net.Sockets.TcpClient client, SslConfiguration configuration) : this(client, configuration, true) { }

		/// <summary>
		/// Constructs a TCP client.
		/// </summary>
		/// <param name="client">The TCP client as inner client.</param>
		/// <exception cref="ArgumentException"><paramref name="client"/> is not connected to a remote host.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="client"/> is <see langword="null"/>.</exception>
		public TcpClient(System.Net.Sockets.TcpClient client) : this(client, null, false) { }

		/// <summary>
		/// Contains the either a unsecured or secured network stream.
		/// </summary>
		public Stream NetworkStream { get; }

		/// <summary>
		/// Gets a value indicating whether the connection is secured.
		/// </summary>
		public Boolean IsSecured => NetworkStream is SslStream;

		/// <summary>
		/// Gets a value indicating whether certificate revocation status is checked during authentication in secured connections.
		/// </summary>
		public Boolean CheckCertificateRevocationStatus => (NetworkStream as SslStream)?.CheckCertRevocationStatus == true;

		/// <summary>
		/// Gets the general encryption algorithm used for data in secured connections.
		/// </summary>
		public CipherAlgorithmType CipherAlgorithm => (NetworkStream as SslStream)?.CipherAlgorithm ?? CipherAlgorithmType.None;

		/// <summary>
		/// Gets the strength of the bulk data encryption algorithm in secured connections.
		/// </summary>
		public Int32 CipherStrength => (NetworkStream as SslStream)?.CipherStrength ?? DefaultIntegerValue;

		/// <summary>
		/// Gets the algorithm used for generating message authentication codes (MACs).
		/// </summary>
		public HashAlgorithmType HashAlgorithm => (NetworkStream as SslStream)?.HashAlgorithm ?? HashAlgorithmType.None;

		/// <summary>
		/// Gets the strength of the MAC algorithm.
		/// </summary>
		public Int32 HashStrength => (NetworkStream as SslStream)?.HashStrength ?? DefaultIntegerValue;

		/// <summary>
		/// Gets a value indicating whether the client is authenticated in secured connections.
		/// </summary>
		public Boolean IsAuthenticated => (NetworkStream as SslStream)?.IsAuthenticated == true;

		/// <summary>
		/// Gets a value indicating whether all messages exchanged in a secured connection are encrypted.
		/// </summary>
		public Boolean IsEncrypted => (NetworkStream as SslStream)?.IsEncrypted == true;

		/// <summary>
		/// Gets a value indicating whether both client and server have been authenticated in a secured connection.
		/// </summary>
		public Boolean IsMutuallyAuthenticated => (NetworkStream as SslStream)?.IsMutuallyAuthenticated == true;

		/// <summary>
		/// Gets a value indicating whether all messages exchanged in a secured connection are signed.
		/// </summary>
		public Boolean IsSigned => (NetworkStream as SslStream)?.IsSigned == true;

		/// <summary>
		/// Gets the algorithm used for secure key exchange in in secured connections.
		/// </summary>
		public ExchangeAlgorithmType KeyExchangeAlgorithm => (NetworkStream as SslStream)?.KeyExchangeAlgorithm ?? ExchangeAlgorithmType.None;

		/// <summary>
		/// Gets the strength of the key exchange algorithm in secured connections.
		/// </summary>
		public Int32 KeyExchangeStrength => (NetworkStream as SslStream)?.KeyExchangeStrength ?? DefaultIntegerValue;

		/// <summary>
		/// Gets the local certificate used for authenticating the local computer in SSL secured connections.
		/// </summary>
		/// <returns>An object that represents the local certificate.</returns>
		public X509Certificate? LocalCertificate => (NetworkStream as SslStream)?.LocalCertificate;

		/// <summary>
		/// Gets the certificate used by the remote party to authenticate the remote computer in secured connections.
		/// </summary>
		/// <returns>An object that represents the certificate used by the remote computer to authenticate the remote computer.</returns>
		public X509Certificate? RemoteCertificate => (NetworkStream as SslStream)?.RemoteCertificate;

		/// <summary>
		/// Gets the protocol used to authenticate this TCP connection in secured connections.
		/// </summary>
		public SslProtocols SslProtocol => (NetworkStream as SslStream)?.SslProtocol ?? SslProtocols.None;

		/// <summary>
		/// Gets the Transport Context used by the ChannelBinding class to support  extended protection for authentication of secured connections.
		/// </summary>
		public TransportContext? TransportContext => (NetworkStream as SslStream)?.TransportContext;

		/// <summary>
		/// Gets the amount of data that has been received from the network and is available to be read.
		/// </summary>
		public Int32 AvailableData => _client.Available;

		/// <summary>
		/// Gets a value indicating whether the underlying <see cref="System.Net.Sockets.Socket"/> for a <see cref="System.Net.Sockets.TcpClient"/> is connected to a remote host.
		/// </summary>
		public Boolean Connected => _client.Connected;

		/// <summary>
		/// Gets or sets the sub-protocol.
		/// </summary>
		public String? SubProtocol { get; set; }

		/// <summary>
		/// Gets or sets the size of receive buffer.
		/// </summary>
		/// <value>The size of receive buffer.</value>
		/// <exception cref="NullReferenceException">The size of the receiver buffer cannot be accessed.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The size of the receiver buffer is zero or negative.</exception>
		/// <exception cref="SocketException">An error occurred when getting the option value or setting the option value on an underlying communication socket.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public Int32 ReceiveBufferSize
		{
			// Setting a value of zero or less throws ArgumentOutOfRangeException, as documented
			// above.
			get => _client.ReceiveBufferSize;
			set => _client.ReceiveBufferSize = value;
		}

		/// <summary>
		/// Gets or sets the size of send buffer.
		/// </summary>
		/// <value>The size of send buffer.</value>
		/// <exception cref="NullReferenceException">The size of the send buffer cannot be accessed.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The size of the send buffer is zero or negative.</exception>
		/// <exception cref="SocketException">An error occurred when getting the option value or setting the option value on an underlying communication socket.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public Int32 SendBufferSize
		{
			// Same range rule as the receive buffer size.
			get => _client.SendBufferSize;
			set => _client.SendBufferSize = value;
		}

		/// <summary>
		/// Gets or sets a <see cref="System.Boolean"/> value that indicates whether the <see cref="StreamWriter"/> will flush its buffer to the underlying network stream after every write.
		/// </summary>
		/// <value><see langword="true"/> if the <see cref="StreamWriter"/> will flush its buffer to the underlying network stream; otherwise, <see langword="false"/>.</value>
		public Boolean AutoFlush
		{
			// When false, WriteLine only fills the writer's buffer; Flush must be called before
			// the peer sees the text.
			get => _writer.AutoFlush;
			set => _writer.AutoFlush = value;
		}

		/// <summary>
		/// Gets a value indicating whether the keep-alive is running.
		/// </summary>
		/// <value><see langword="true"/> if keep-alive is running; otherwise, <see langword="false"/>.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean KeepAliveRunning => _checkAliveTask?.IsCompleted == false;

		/// <summary>
		/// Gets or sets a flag indicating whether the connection is disposed.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean IsDisposed
		{
			// The safe accessors take the flag's lock; inside Dispose the flag is read through the
			// unsafe value instead to avoid taking it twice.
			get => _isDisposed.SafeValue;
			set => _isDisposed.SafeValue = value;
		}

		/// <summary>
		/// Disposes the connection.
		/// </summary>
		public void Dispose() => Dispose(true);

		/// <summary>
		/// Gets or sets the keep-alive wait time.
		/// </summary>
		/// <exception cref="InvalidOperationException">The keep-alive time cannot be infinite.</exception>
		public TimeSpan KeepAliveTime
		{
			// The setter rejects infinity, so the microsecond conversion in CheckAlive always gets
			// a finite value; 1 second is 10,000,000 ticks, or 1,000,000 microseconds for Poll.
			get => _keepAliveTime;
			set
			{
				// Check if the keep-alive is infinite.
				if (TimeSpan.Equals(value, Timeout.InfiniteTimeSpan)) throw new InvalidOperationException("WebSocket keep-alive time must not be infinite.");

				// Assign the keep-alive time.
				_keepAliveTime = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the keep-alive thread is running.
		/// </summary>
		/// <value><see langword="true"/> if keep-alive thread is running; otherwise, <see langword="false"/>.</value>
		Boolean IKeepAliveConfigurator.KeepAliveRunning
		{
			get
			{
				// The lock pairs with CheckAlive and Dispose, so the result is never read while a
				// task is being assigned.
				lock (_checkAliveTaskLock)
				{
					// Return a value indicating whether the keep-alive is running.
					return KeepAliveRunning;
				}
			}
		}

		/// <summary>
		/// Checks if the connection is alive.
		/// </summary>
		/// <param name="changedCallback">The changed callback.</param>
		/// <param name="errorCallback">The error callback, if any.</param>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <returns><see langword="true"/> if check is alive started; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="changedCallback"/> is <see langword="null"/>.</exception>
		Boolean IKeepAliveProvider.CheckAlive(ConnectionChangedCallback changedCallback, ConnectionErrorCallback? errorCallback, CancellationToken? cancellationToken)
		{
			// Check if the keep-alive has a null reference.
			changedCallback.ThrowIfNull(nameof(changedCallback));

			#region Check Alive
			// The disposal check and the running check share one lock with Dispose, so at most one
			// check-alive task runs and none can start once disposal has begun.
			lock (_checkAliveTaskLock)
			{
				// Check if the object is disposed.
				if (_disposeStarted || IsDisposed) DisposeHelper.ThrowObjectDisposedException(GetType());

				// Check if the keep-alive is already running.
				if (KeepAliveRunning) return false;

				// Create the cancellation token.
				CancellationToken token = CreateCancellationToken(cancellationToken);

				// Run the check alive.
				RunCheckAlive(changedCallback, errorCallback, token);

				// Return a value indicating whether the check alive was started.
				return true;
			}
			#endregion
		}

		/// <summary>
		/// Signals that data has been sent.
		/// </summary>
		/// <exception cref="InvalidOperationException"><see cref="_sendEvent"/> could not signal that data has been sent.</exception>
		private void SetSend()
		{
			// Signal that data has been sent.
			if (!(_sendEvent.Set())) throw new InvalidOperationException("Cannot signal that data has been sent.");
		}

		/// <summary>
		/// Gets a value indicating whether the client is connected.
		/// </summary>
		/// <param name="errorCode">The socket error code.</param>
		/// <returns><see langword="true"/> if the client is connected; otherwise, <see langword="false"/>.</returns>
		private static Boolean IsConnected(SocketError errorCode) => errorCode == SocketError.Success || errorCode == SocketError.WouldBlock;

		/// <summary>
		/// Ends preceding sending.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object.</param>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> has an invalid async state, the client is <see langword="null"/> or the socket is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidCastException">The async state cannot be cast to type <see cref="TcpClient"/>.</exception>
		private static void Send(IAsyncResult asyncResult)
		{
			// Check if the async result is not null.
			asyncResult.ThrowIfNull(nameof(asyncResult));

			// Check if the state is not null.
			Object state = asyncResult.AsyncState ?? throw new ArgumentException("Async state cannot be null.", nameof(asyncResult));

			// Check if the cast is invalid.
			if (!(state is TcpClient client)) throw new InvalidCastException($"Unable to cast object of type '{state.GetType()}' to type '{typeof(TcpClient)}'.");

			// Any outcome of EndSend, success or exception, ends in SetSend, so the waiting
			// check-alive loop is always released and never has to time out because a completion
			// was lost.
			try
			{
				// Check if the client is null.
				System.Net.Sockets.TcpClient tcpClient = client._client ?? throw new ArgumentException("The client of the TCP connection is null.", nameof(asyncResult));

				// Check if the socket is null.
				Socket socket = tcpClient.Client ?? throw new ArgumentException("The socket of the client of the TCP connection is null.", nameof(asyncResult));

				// Check if the client was disconnected.
				client._isConnected = socket.EndSend(asyncResult, out SocketError errorCode) == 0 && IsConnected(errorCode);
			}
			catch (SocketException exception)
			{
				// Check if the client was disconnected.
				client._isConnected = IsConnected(exception.SocketErrorCode);
			}
			catch
			{
				// Check whether the connection is not alive.
				client._isConnected = false;
			}
			finally
			{
				// Signal that data has been sent.
				client.SetSend();
			}
		}

		/// <summary>
		/// Determines whether data is available.
		/// </summary>
		/// <returns><see langword="true"/> if data is available; otherwise, <see langword="false"/>.</returns>
		private Boolean IsDataAvailable() => AvailableData > 0;

		/// <summary>
		/// Determines whether data is available or the peer has closed the connection.
		/// </summary>
		/// <returns><see langword="true"/> if data is available or the connection is closed; otherwise, <see langword="false"/>.</returns>
		private Boolean IsDataAvailableOrClosed() => IsDataAvailable() || _client.Client?.Poll(0, SelectMode.SelectRead) == true;

		/// <summary>
		/// Waits for data to become available within the specified amount of time. Spin-waits for the specified amount of time or until data is available or the peer has closed the connection.
		/// </summary>
		/// <param name="timeout">The amount of time to wait for data to become available.</param>
		/// <exception cref="TimeoutException">No data has become available to be read within the specified interval.</exception>
		private void WaitForAvailableData(TimeSpan timeout)
		{
			// Check if data is available within the specified amount of time.
			if (!(SpinWait.SpinUntil(IsDataAvailableOrClosed, timeout))) throw new TimeoutException("No data has become available to be read within the specified interval.");
		}

		/// <summary>
		/// Checks whether the connection is alive.
		/// </summary>
		/// <param name="state">A state containing a callback function to invoke when the connection status changes and the wait handle of the cancellation.</param>
		/// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidCastException">The state cannot be cast from type <see cref="Object"/> to type <see cref="ValueTuple{ConnectionChangedCallback, WaitHandle}"/>.</exception>
		/// <exception cref="InvalidOperationException">The socket is <see langword="null"/>.</exception>
		private void CheckAlive(Object state)
		{
			// Check if the state is null.
			state.ThrowIfNull(nameof(state));

			// Deconstruct the state.
			(ConnectionChangedCallback changedCallback, WaitHandle waitHandle) = ((ConnectionChangedCallback, WaitHandle))state;

			// Get the keep-alive interval.
			TimeSpan interval = KeepAliveInterval;

			// Get the keep-alive wait time.
			TimeSpan keepAliveTime = KeepAliveTime;

			// Get the keep-alive wait time in microseconds.
			Int32 keepAliveTimeInMicroseconds = TimeSpan.Equals(keepAliveTime, Timeout.InfiniteTimeSpan) ? DefaultIntegerValue : Convert.ToInt32(keepAliveTime.Ticks / TicksPerMicrosecond);

			// Check if the connection should keep being alive.
			Boolean shouldKeepAlive = true;

			// Check if the task has been cancelled.
			while (shouldKeepAlive && !(waitHandle.WaitOne(interval)))
			{
#pragma warning disable CA2000
				// Declare whether the connection is alive.
				Boolean isAlive = false;

				// Check if the client is connected.
				if (Connected)
				{
					// The check runs under the reader lock so that reads on the stream never
					// interleave with the poll, and data counted as available here belongs to the
					// same reader state.
					lock (_readerLock)
					{
						// A socket error counts as alive only when its code is Success or
						// WouldBlock; a disposed socket always counts as not alive. Any other
						// exception escapes the loop, faults the task and is passed to the error
						// callback.
						try
						{
							// Check if data is available.
							if (IsDataAvailable())
							{
								// Indicate that the connection is alive.
								isAlive = true;
							}
							// Data is not available.
							else
							{
								// Check if the socket is null.
								Socket socket = _client.Client ?? throw new InvalidOperationException("Client socket not available.");

								// Check if the connection is not close or a receive buffer is not null.
								if (!(socket.Poll(keepAliveTimeInMicroseconds, SelectMode.SelectRead)) || IsDataAvailable())
								{
									// Indicate that the connection is alive.
									isAlive = true;
								}
								// The connection is close and a receive buffer is null.
								else
								{
									// A zero-length send is the probe: Poll reported the socket
									// readable with no data, which also happens when the peer has
									// closed, so the send completion decides. If the send does not
									// signal within the keep-alive time, isAlive stays false.
									Byte[] buffer = Array.Empty<Byte>();

									// Check if sending cannot begin.
									if (socket.BeginSend(buffer, 0, 0, SocketFlags.None, Send, this) is null) throw new InvalidOperationException("Cannot begin checking keep-alive.");

									// Check if sending was completed within the keep-alive wait time.
									if (_sendEvent.WaitOne(keepAliveTime))
									{
										// Indicate whether the connection is alive.
										isAlive = _isConnected;
									}
								}
							}
						}
						catch (SocketException exception)
						{
							// Indicate whether the connection is alive.
							isAlive = IsConnected(exception.SocketErrorCode);
						}
						catch (ObjectDisposedException)
						{
							// Indicate that the connection is not alive.
							isAlive = false;
						}
					}
				}

				// Check if the connection's status changed.
				if (_isAlive ^ isAlive) shouldKeepAlive = changedCallback(isAlive);

				// Assign the flag indicating whether the connection is alive.
				_isAlive = isAlive;
#pragma warning restore CA2000
			}
		}

		/// <summary>
		/// Reports a faulted check alive task.
		/// </summary>
		/// <param name="checkAliveTask">The check alive task.</param>
		/// <param name="state">The error callback.</param>
		/// <exception cref="ArgumentNullException"><paramref name="checkAliveTask"/> is <see langword="null"/>.</exception>
		private void CheckAliveFaulted(Task checkAliveTask, Object? state)
		{
			// Get the error callback.
			ConnectionErrorCallback? errorCallback = (ConnectionErrorCallback?)state;

			// Check if the error callback is null.
			if (errorCallback is null) return;

			// Check if the check alive has a null reference.
			checkAliveTask.ThrowIfNull(nameof(checkAliveTask));

			// Check if the check alive has been faulted.
			if (checkAliveTask.IsFaulted) errorCallback(checkAliveTask.Exception!);
		}

		/// <summary>
		/// Creates the cancellation token.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <returns>The cancellation token.</returns>
		private CancellationToken CreateCancellationToken(CancellationToken? cancellationToken)
		{
			// With no new token and an existing source, the old token is reused, so a restarted
			// check after a finished loop shares the earlier cancellation. A new token disposes
			// the old source and links a fresh one to the caller's token.
			lock (_cancellationLock)
			{
				// Check if a cancellation token already exists.
				if (_cancellationTokenSource is not null)
				{
					// Check if a cancellation token is not present.
					if (!(cancellationToken.HasValue)) return _cancellationTokenSource.Token;

					// Dispose the cancellation token.
					_cancellationTokenSource.Dispose();
				}

				// Check if a cancellation token is not present.
				_cancellationTokenSource = cancellationToken is null ? new CancellationTokenSource() : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken.Value);

				// Get the cancellation token.
				CancellationToken token = _cancellationTokenSource.Token;

				// Return the cancellation token.
				return token;
			}
		}

		/// <summary>
		/// Runs the check alive task in a separate thread.
		/// </summary>
		/// <param name="changedCallback">The callback for when the keep-alive changes.</param>
		/// <param name="errorCallback">The callback when the keep-alive fails, if any.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		private void RunCheckAlive(ConnectionChangedCallback changedCallback, ConnectionErrorCallback? errorCallback, CancellationToken cancellationToken)
		{
			// Get the default task scheduler.
			TaskScheduler scheduler = TaskScheduler.Default;

			// Start checking whether the connection is alive in a background long-running task.
			_checkAliveTask = Task.Factory.StartNew(CheckAlive, (changedCallback, cancellationToken.WaitHandle), cancellationToken, TaskCreationOptions.LongRunning, scheduler);

			// Continue running the task in case of an exception.
			_checkAliveFaultedTask = _checkAliveTask.ContinueWith(CheckAliveFaulted, errorCallback, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, scheduler);
		}

		/// <summary>
		/// Cancels the check alive task.
		/// </summary>
		private void CancelCheckAlive()
		{
			// Cancel is skipped when cancellation was already requested, so repeated calls from
			// Dispose are harmless; the source itself is disposed only in Dispose.
			lock (_cancellationLock)
			{
				// Check if the cancellation token exists.
				if (!(_cancellationTokenSource is null) && !(_cancellationTokenSource.IsCancellationRequested)) _cancellationTokenSource.Cancel();
			}
		}

		/// <summary>
		/// Reads data from the network stream.
		/// </summary>
		/// <param name="buffer">The buffer to read the data into.</param>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>The number of bytes read.</returns>
		private Int32 Read(Byte[] buffer, Int32 count)
		{
			// Byte reads share the reader lock with the line reads and the alive check, so the
			// background poll can never run between the length check and the read.
			lock (_readerLock)
			{
				// Read the data in the network stream.
				return NetworkStream.Read(buffer, 0, count);
			}
		}

		/// <summary>
		/// Reads data from the network within the specified amount of time and a buffer that stores the read bytes.
		/// </summary>
		/// <param name="timeout">The amount of time to read data from the network.</param>
		/// <param name="buffer">The buffer that stores the read bytes.</param>
		/// <returns>The number of bytes read.</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="IOException">The number of bytes read in the buffer is not equal to the expected number of bytes read.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public Int32 Read(TimeSpan timeout, out Byte[] buffer)
		{
			// Wait for data to be available within the specified amount of time.
			WaitForAvailableData(timeout);

			// Declare the expected number of bytes read.
			Int32 expectedNumberOfBytesRead = _client.Available;

			// Declare the buffer.
			buffer = new Byte[expectedNumberOfBytesRead];

			// Declare the number of bytes read.
			Int32 numberOfBytesRead = Read(buffer, expectedNumberOfBytesRead);

			// Check if the connection is unsecured and the number of bytes read is not equal to the expected number of bytes read.
			if (NetworkStream is not SslStream && numberOfBytesRead != expectedNumberOfBytesRead) throw new IOException($"The number of bytes read into the buffer does not equal the length of the buffer that stores the bytes read from the TCP client: {numberOfBytesRead} != {expectedNumberOfBytesRead}");

			// Return the number of bytes read.
			return numberOfBytesRead;
		}

		/// <summary>
		/// Reads data from the network and a buffer that stores the read bytes with an infinite amount of time.
		/// </summary>
		/// <param name="buffer">The buffer that stores the read bytes.</param>
		/// <returns>The number of bytes read.</returns>
		/// <exception cref="IOException">The number of bytes read in the buffer is not equal to the expected number of bytes read.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public Int32 Read(out Byte[] buffer) => Read(Timeout.InfiniteTimeSpan, out buffer);

		/// <summary>
		/// Reads data from the network with the specified encoding and within the specified amount of time.
		/// </summary>
		/// <param name="encoding">The encoding of the data.</param>
		/// <param name="timeout">The amount of time to read data from the network.</param>
		/// <returns>The data read as a string.</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="encoding"/> is <see langword="null" />.</exception>
		/// <exception cref="IOException">The number of bytes read in the buffer is not equal to the expected number of bytes read.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String Read(Encoding encoding, TimeSpan timeout)
		{
			// Check if the encoding is null.
			encoding.ThrowIfNull(nameof(encoding));

			// Read the data in the network stream.
			Int32 numberOfBytesRead = Read(timeout, out Byte[] buffer);

			// Read the data in the buffer with the specified encoding.
			return encoding.GetString(buffer, 0, numberOfBytesRead);
		}

		/// <summary>
		/// Reads data from the network with the specified encoding and an infinite amount of time.
		/// </summary>
		/// <param name="encoding">The encoding of the data.</param>
		/// <returns>The data read as a string.</returns>
		/// <exception cref="IOException">The number of bytes read in the buffer is not equal to the expected number of bytes read.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String Read(Encoding encoding) => Read(encoding, Timeout.InfiniteTimeSpan);

		/// <summary>
		/// Reads a line of characters from the current stream and writes the data to a string within the specified amount of time.
		/// </summary>
		/// <param name="timeout">The amount of time to read data from the network.</param>
		/// <returns>The next line from the input stream, or <see langword="null"/> if all characters have been read.</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="OutOfMemoryException">There is insufficient memory to allocate a buffer for the returned string.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String? ReadLine(TimeSpan timeout)
		{
			// Wait for data to be available within the specified amount of time.
			WaitForAvailableData(timeout);

			// The wait for data happens outside the lock, so a long or infinite timeout does not
			// block the alive check; data seen during the wait may already be consumed by another
			// reader when the lock is taken.
			lock (_readerLock)
			{
				// Read the line.
				return _reader.ReadLine();
			}
		}

		/// <summary>
		/// Reads a line of characters from the current stream and writes the data to a string with an infinite amount of time.
		/// </summary>
		/// <returns>The next line from the input stream, or <see langword="null"/> if all characters have been read.</returns>
		/// <exception cref="OutOfMemoryException">There is insufficient memory to allocate a buffer for the returned string.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String? ReadLine() => ReadLine(Timeout.InfiniteTimeSpan);

		/// <summary>
		/// Reads all characters from the current position to the end of the stream within the specified amount of time.
		/// </summary>
		/// <param name="timeout">The amount of time to read data from the network.</param>
		/// <returns>The rest of the stream as a string, from the current position to the end. If the current position is at the end of the stream, returns an empty string ("").</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="OutOfMemoryException">There is insufficient memory to allocate a buffer for the returned string.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String ReadToEnd(TimeSpan timeout)
		{
			// Wait for data to be available within the specified amount of time.
			WaitForAvailableData(timeout);

			// ReadToEnd returns only at end of stream, so on an open connection it blocks under
			// the reader lock until the peer closes, which also stalls the alive check.
			lock (_readerLock)
			{
				// Read all data until the end.
				return _reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Reads all characters from the current position to the end of the stream with an infinite amount of time.
		/// </summary>
		/// <returns>The rest of the stream as a string, from the current position to the end. If the current position is at the end of the stream, returns an empty string ("").</returns>
		/// <exception cref="OutOfMemoryException">There is insufficient memory to allocate a buffer for the returned string.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public String ReadToEnd() => ReadToEnd(Timeout.InfiniteTimeSpan);

		/// <summary>
		/// Writes data to the network within the specified amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(Byte[] data, TimeSpan timeout, CancellationToken cancellationToken)
		{
			// Check if the data is null.
			data.ThrowIfNull(nameof(data));

			// Only one write runs at a time. The async write is waited on inside the lock, so a
			// timed-out write still holds the lock for the whole wait.
			lock (_writerLock)
			{
				// Write the data asynchronously to the network stream.
				using Task task = NetworkStream.WriteAsync(data, 0, data.Length, cancellationToken);

				// Wait for the task to complete before continuing.
				task.WaitForCompletionAndCheckStatus(timeout, cancellationToken);
			}
		}

		/// <summary>
		/// Writes data to the network within the specified amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(Byte[] data, TimeSpan timeout) => Write(data, timeout, CancellationToken.None);

		/// <summary>
		/// Writes data to the network with an infinite amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(Byte[] data, CancellationToken cancellationToken) => Write(data, Timeout.InfiniteTimeSpan, cancellationToken);

		/// <summary>
		/// Writes data to the network with an infinite amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(Byte[] data)
		{
			// Check if the data is null.
			data.ThrowIfNull(nameof(data));

			// The synchronous byte write uses the same lock as the timed writes and the
			// StreamWriter writes, so bytes from different callers are never interleaved.
			lock (_writerLock)
			{
				// Write the data synchronously to the network stream.
				NetworkStream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Writes data to the network with the specified encoding and within the specified amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="encoding">The encoding of the data.</param>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> or <paramref name="encoding"/> is <see langword="null" />.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(String data, Encoding encoding, TimeSpan timeout, CancellationToken cancellationToken)
		{
			// Check if the data is null.
			data.ThrowIfNull(nameof(data));

			// Check if the encoding is null.
			encoding.ThrowIfNull(nameof(encoding));

			// Write the data to the network stream.
			Write(encoding.GetBytes(data), timeout, cancellationToken);
		}

		/// <summary>
		/// Writes data to the network with the specified encoding and within the specified amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="encoding">The encoding of the data.</param>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> or <paramref name="encoding"/> is <see langword="null" />.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(String data, Encoding encoding, TimeSpan timeout) => Write(data, encoding, timeout, CancellationToken.None);

		/// <summary>
		/// Writes data to the network with the specified encoding and an infinite amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="encoding">The encoding of the data.</param>
		/// <param name="cancellationToken">The cancellation token, if any.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> or <paramref name="encoding"/> is <see langword="null" />.</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(String data, Encoding encoding, CancellationToken cancellationToken) => Write(data, encoding, Timeout.InfiniteTimeSpan, cancellationToken);

		/// <summary>
		/// Writes data to the network with the specified encoding and an infinite amount of time.
		/// </summary>
		/// <param name="data">The data to be written.</param>
		/// <param name="encoding">The encoding of the data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="data"/> or <paramref name="encoding"/> is <see langword="null" />.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Write(String data, Encoding encoding)
		{
			// Check if the data is null.
			data.ThrowIfNull(nameof(data));

			// Check if the encoding is null.
			encoding.ThrowIfNull(nameof(encoding));

			// Write the data to the network stream.
			Write(encoding.GetBytes(data));
		}

		/// <summary>
		/// Writes a line of characters to the network within the specified amount of time.
		/// </summary>
		/// <param name="data">The data to be written. If <paramref name="data"/> is <see langword="null"/>, only the line terminator is written.</param>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void WriteLine(String? data, TimeSpan timeout)
		{
			// Text written through the StreamWriter stays in its buffer until a flush, unless
			// AutoFlush is on; the wait covers only the hand-off to the writer.
			lock (_writerLock)
			{
				// Write the line asynchronously to the network stream.
				using Task task = _writer.WriteLineAsync(data);

				// Wait for the task to complete before continuing.
				task.WaitForCompletionAndThrowException(timeout);
			}
		}

		/// <summary>
		/// Writes a line of characters to the network with an infinite amount of time.
		/// </summary>
		/// <param name="data">The data to be written. If <paramref name="data"/> is <see langword="null"/>, only the line terminator is written.</param>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void WriteLine(String? data)
		{
			// Same writer lock as the byte writes, so text and raw bytes queued by different
			// threads keep their order on the stream.
			lock (_writerLock)
			{
				// Write the data synchronously to the network stream.
				_writer.WriteLine(data);
			}
		}

		/// <summary>
		/// Clears all buffers for the current writer and causes any buffered data to be written within the specified amount of time.
		/// </summary>
		/// <param name="timeout">The amount of time to write data to the network.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="timeout"/> is non-positive or not equal to <see cref="Timeout.InfiniteTimeSpan"/>.</exception>
		/// <exception cref="TimeoutException">The operation has timed out.</exception>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Flush(TimeSpan timeout)
		{
			// Flush uses the writer lock, so buffered text is never pushed out while a raw byte
			// write is half done.
			lock (_writerLock)
			{
				// Clear and write the data asynchronously to the network stream.
				using Task task = _writer.FlushAsync();

				// Wait for the task to complete before continuing.
				task.WaitForCompletionAndThrowException(timeout);
			}
		}

		/// <summary>
		/// Clears all buffers for the current writer and causes any buffered data to be written with an infinite amount of time.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The object has been closed.</exception>
		public void Flush()
		{
			// Synchronous flush waits without a time limit while holding the writer lock.
			lock (_writerLock)
			{
				// Clear and write the data synchronously to the network stream.
				_writer.Flush();
			}
		}

		/// <summary>
		/// Disposes or finalizes the connection.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected virtual void Dispose(Boolean disposing)
		{
			// Disposal holds the upgradeable read lock of the disposed flag for its whole run, so
			// a second concurrent Dispose call waits here until the first one has finished and
			// then returns at the flag check below.
			ReaderWriterLockSlim disposeLock = _isDisposed.ValueLock;
			disposeLock.EnterUpgradeableReadLock();
			try
			{
				// The unsafe read is used because this thread already holds the flag's lock; going
				// through the safe accessor here would try to take the same lock again.
				if (_isDisposed.UnsafeValue) return;

				if (disposing)
				{
					// Cancelling and raising the dispose-started flag under the check-alive lock
					// means CheckAlive either starts its task before this block, so the task is
					// cancelled and awaited below, or sees the flag and throws; no new task can
					// start after cancellation.
					lock (_checkAliveTaskLock)
					{
						// Cancel the check alive task.
						CancelCheckAlive();

						// Indicate that disposal has started.
						_disposeStarted = true;
					}

					// Dispose the writer.
					_writer.Dispose();

					// Dispose the client.
					_client.Dispose();

					// Dispose the network stream.
					NetworkStream.Dispose();

					// Dispose the reader.
					_reader.Dispose();

					// Wait for the background tasks to finish running.
					_checkAliveTask?.WaitForCompletion();
					// The continuation is awaited after the check-alive task, so a fault in the
					// background loop is reported to the error callback before the cancellation
					// token source is disposed and the flag is set.
					_checkAliveFaultedTask?.WaitForCompletion();

					// The token source is disposed only after both background tasks have finished,
					// because the check-alive loop waits on the source's wait handle and would
					// otherwise touch a disposed handle.
					lock (_cancellationLock)
					{
						// Dispose the cancellation token source.
						_cancellationTokenSource?.Dispose();
					}
				}

				// Indicate that disposal has finished.
				IsDisposed = true;
			}
			finally
			{
				// The lock is released in finally so that an exception thrown while disposing the
				// client, stream, reader or writer cannot leave the disposed flag locked; in that
				// case the flag stays false.
				disposeLock.ExitUpgradeableReadLock();
			}
		}
	}
}
