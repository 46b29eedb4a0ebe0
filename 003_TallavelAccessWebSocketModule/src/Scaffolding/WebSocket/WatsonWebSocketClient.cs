/*
 * Wraps one ClientWebSocket per successful start. Start configures keep-alive, the optional
 * certificate override and the ConfigureOptions callback, then connects within a timeout. Once
 * connected, it stores the socket under stateLock_, raises ServerConnected and runs
 * ReceiveLoopAsync on a pool task. The loop joins fragments into whole messages, counts them and
 * raises MessageReceived until a close frame, cancellation or a socket error ends it. Stop sends a
 * close frame, cancels the loop and waits for it briefly. Both the loop's end and Stop call
 * OnDisconnected, whose socket and flag check lets ServerDisconnected fire once per opened socket.
 * Sends are serialized by sendLock_.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.WebSocket
{
    using System;
    using System.IO;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The client socket of a connection, over System.Net.WebSockets.ClientWebSocket. Start opens
    /// the socket and runs a receive loop that raises MessageReceived for each complete message;
    /// ServerConnected and ServerDisconnected report the socket opening and closing. The options
    /// given through ConfigureOptions (subprotocol and the like) apply when the socket is opened.
    /// </summary>
    internal class WatsonWebSocketClient : IClientWebSocket
    {
        private readonly Uri serverUri_;
        /// <summary>
        /// ClientWebSocket allows only one send at a time. The semaphore queues SendAsync callers
        /// and, unlike lock, can be awaited.
        /// </summary>
        private readonly SemaphoreSlim sendLock_ = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards socket_ and connected_, which the receive loop, Stop, SendAsync and Dispose touch
        /// from different threads.
        /// </summary>
        private readonly object stateLock_ = new object();
        private Action<ClientWebSocketOptions> configureOptions_;
        private ClientWebSocket socket_;
        private CancellationTokenSource receiveTokenSource_;
        private Task receiveTask_;
        private bool connected_;
        private bool disposed_;

        public WatsonWebSocketClient(string serverIp, int serverPort, bool useSsl)
            : this(new Uri($"{(useSsl ? "wss" : "ws")}://{serverIp}:{serverPort}/"))
        {
        }

        public WatsonWebSocketClient(Uri accessUri)
        {
            serverUri_ = accessUri ?? throw new ArgumentNullException(nameof(accessUri));
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler ServerConnected;

        public event EventHandler ServerDisconnected;

        /// <summary>
        /// Accepts server certificates that fail validation, such as self-signed ones.
        /// </summary>
        public bool AcceptInvalidCertificates { get; set; }

        public bool Connected
        {
            get
            {
                lock (stateLock_)
                {
                    // All three must hold. A socket the server has closed already reads false
                    // here, before the loop clears connected_.
                    return connected_ && socket_ != null && socket_.State == WebSocketState.Open;
                }
            }
        }

        public bool EnableStatistics { get; set; } = true;

        /// <summary>
        /// Seconds between keep-alive pings.
        /// </summary>
        public int KeepAliveInterval { get; set; } = 30;

        public Statistics Stats { get; } = new Statistics();

        /// <summary>
        /// Passed as the sender id in each MessageReceived.
        /// </summary>
        private string ServerIpPort => $"{serverUri_.Host}:{serverUri_.Port}";

        public WatsonWebSocketClient ConfigureOptions(Action<ClientWebSocketOptions> options)
        {
            // Only stored; it applies from the next start on and replaces an earlier callback.
            // Returning this allows chaining.
            configureOptions_ = options;
            return this;
        }

        /// <summary>
        /// Opens the socket and waits at most timeout seconds for it. False when the server cannot
        /// be reached, refuses the socket or the time runs out.
        /// </summary>
        public async Task<bool> StartWithTimeoutAsync(int timeout = 30, CancellationToken token = default(CancellationToken))
        {
            if (disposed_)
            {
                throw new ObjectDisposedException(nameof(WatsonWebSocketClient));
            }

            // An open connection is kept and no new socket is made.
            if (Connected)
            {
                return true;
            }

            var socket = new ClientWebSocket();
            // With the default 30, the socket pings every 30 seconds.
            socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(KeepAliveInterval);
            if (AcceptInvalidCertificates)
            {
                socket.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }

            // Runs last, so it can override the keep-alive or certificate settings made above.
            configureOptions_?.Invoke(socket.Options);

            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                // Either the caller's token or the timeout stops the connect. A timeout of 30
                // allows 30 seconds.
                timeoutSource.CancelAfter(TimeSpan.FromSeconds(timeout));
                try
                {
                    await socket.ConnectAsync(serverUri_, timeoutSource.Token).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is WebSocketException || exception is OperationCanceledException
                                                  || exception is IOException || exception is System.Net.Http.HttpRequestException)
                {
                    // A failed socket is disposed, nothing is stored and no event is raised.
                    socket.Dispose();
                    return false;
                }
            }

            lock (stateLock_)
            {
                socket_ = socket;
                connected_ = true;
                // A new token source for each opened socket. Stop and Dispose cancel it to end
                // that socket's loop.
                receiveTokenSource_ = new CancellationTokenSource();
            }

            if (EnableStatistics)
            {
                // The counters restart with each connection.
                Stats.Reset();
            }

            // Raised before the receive loop starts, so the handlers run before any
            // MessageReceived.
            ServerConnected?.Invoke(this, EventArgs.Empty);
            var receiveToken = receiveTokenSource_.Token;
            // The loop gets the socket itself rather than the field, so its OnDisconnected call
            // can tell whether that socket is still the current one.
            receiveTask_ = Task.Run(() => ReceiveLoopAsync(socket, receiveToken));
            return true;
        }

        public void Stop()
        {
            // Blocks the calling thread until the close and the loop wait are done.
            StopAsync().GetAwaiter().GetResult();
        }

        public async Task StopAsync()
        {
            ClientWebSocket socket;
            lock (stateLock_)
            {
                // A snapshot under the lock; the rest of the method works on it.
                socket = socket_;
            }

            if (socket == null)
            {
                return;
            }

            try
            {
                // A close frame is only sent in these two states. CloseOutputAsync does not wait
                // for the server's own close, and is limited to 5 seconds.
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    using (var timeoutSource = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeoutSource.Token).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception) when (exception is WebSocketException || exception is OperationCanceledException || exception is ObjectDisposedException)
            {
                // The socket is gone already; the receive loop ends below.
            }

            // Waits at most 5 seconds for the loop and does not throw when that time runs out.
            receiveTokenSource_?.Cancel();
            if (receiveTask_ != null)
            {
                await Task.WhenAny(receiveTask_, Task.Delay(TimeSpan.FromSeconds(5))).ConfigureAwait(false);
            }

            // If the loop has already reported the disconnect, this call does nothing.
            OnDisconnected(socket);
        }

        /// <summary>
        /// False when the socket is not open or sending fails.
        /// </summary>
        public async Task<bool> SendAsync(string data,
            WebSocketMessageType msgType = WebSocketMessageType.Text,
            CancellationToken token = default(CancellationToken))
        {
            ClientWebSocket socket;
            lock (stateLock_)
            {
                // No socket while not connected, so the method returns false without sending.
                socket = connected_ ? socket_ : null;
            }

            if (socket == null || data == null)
            {
                return false;
            }

            // Encoded before the lock is taken. The counted size is the UTF-8 length, so "ä"
            // counts as 2 bytes.
            var bytes = Encoding.UTF8.GetBytes(data);
            try
            {
                // Cancelled while waiting, the lock was never taken, so this return must stay
                // outside the try whose finally releases it.
                await sendLock_.WaitAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            try
            {
                // The whole text goes out as one frame with endOfMessage set.
                await socket.SendAsync(new ArraySegment<byte>(bytes), msgType, true, token).ConfigureAwait(false);
                if (EnableStatistics)
                {
                    Stats.AddSent(bytes.Length);
                }

                return true;
            }
            catch (Exception exception) when (exception is WebSocketException || exception is OperationCanceledException
                                              || exception is ObjectDisposedException || exception is InvalidOperationException)
            {
                return false;
            }
            finally
            {
                sendLock_.Release();
            }
        }

        public void Dispose()
        {
            if (disposed_)
            {
                return;
            }

            // Set first, so a second Dispose returns early. Clearing connected_ below makes the
            // loop's OnDisconnected return early, so Dispose raises no ServerDisconnected, and
            // Abort skips the close handshake.
            disposed_ = true;
            receiveTokenSource_?.Cancel();
            lock (stateLock_)
            {
                connected_ = false;
                socket_?.Abort();
                socket_?.Dispose();
            }

            sendLock_.Dispose();
        }

        private async Task ReceiveLoopAsync(ClientWebSocket socket, CancellationToken token)
        {
            // Read in 8 KB chunks. A 20,000-byte message takes three reads: 8192, 8192 and 3616
            // bytes.
            var buffer = new byte[8192];
            try
            {
                while (!token.IsCancellationRequested && socket.State == WebSocketState.Open)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                // A close frame ends the loop without a reply; the finally block
                                // still reports the disconnect.
                                return;
                            }

                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        var data = message.ToArray();
                        if (EnableStatistics)
                        {
                            Stats.AddReceived(data.Length);
                        }

                        // Handlers run on the loop's task, so the next receive waits until they
                        // return. The type passed along is that of the last fragment.
                        MessageReceived?.Invoke(this, new MessageReceivedEventArgs(ServerIpPort, data, result.MessageType));
                    }
                }
            }
            catch (Exception exception) when (exception is WebSocketException || exception is OperationCanceledException || exception is ObjectDisposedException)
            {
                // The socket closed or was stopped.
            }
            finally
            {
                // Runs on every exit from the loop, whether normal, by close frame or by
                // exception.
                OnDisconnected(socket);
            }
        }

        /// <summary>
        /// Raises ServerDisconnected once for the socket that was open.
        /// </summary>
        private void OnDisconnected(ClientWebSocket socket)
        {
            lock (stateLock_)
            {
                // Ignores a socket that has since been replaced, and a disconnect that was already
                // reported.
                if (!connected_ || !ReferenceEquals(socket, socket_))
                {
                    return;
                }

                connected_ = false;
            }

            // Raised outside the lock, so handlers may call back into the client.
            ServerDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
