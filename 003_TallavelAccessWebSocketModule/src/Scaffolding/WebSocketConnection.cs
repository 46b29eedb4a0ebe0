/*
 * Runs one client WebSocket session. OpenWebSocket builds the URI and client, wires its events and
 * starts a background iterator task; CloseWebSocket and Dispose stop them again. Received frames
 * are decoded to text, put on a blocking queue and drained one at a time by that task, which
 * deserializes each message and dispatches it to callbacks. Permanent callbacks are registered per
 * command, while SendMessage can attach a one-shot callback keyed by the envelope's Guid. A
 * counter of queued but unhandled messages and a shared lock let the disconnect handler wait for
 * pending messages before reporting Closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Scaffolding.WebSocket;

namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    internal sealed class WebSocketConnection : LoggerBase, IDisposable
    {
        /// <summary>
        /// Held while a message is consumed and while the disconnect handler sets the status, so
        /// that handler cannot raise Closed in the middle of a dispatch.
        /// </summary>
        private readonly object locker_ = new object();
        private readonly IScaffoldingFactory scaffoldingFactory_;
        private readonly Services.WebSocketMessageService.IWebSocketMessageService webSocketMessageService_;
        private readonly string userAgentId_;

        /// <summary>
        /// Unbounded hand-off between the receive handler, which adds decoded text, and the
        /// iterator task, which consumes it in arrival order.
        /// </summary>
        private readonly BlockingCollection<string> incomingMessages_ = new BlockingCollection<string>();
        private readonly ConcurrentDictionary<Guid, ReceivedEnvelopeCallbackDelegate> temporaryCallbackDictionary_ = new ConcurrentDictionary<Guid, ReceivedEnvelopeCallbackDelegate>();
        private readonly ConcurrentDictionary<WebSocketClientCommand, List<PermanentCallback>> permanentCallbackDictionary_ = new ConcurrentDictionary<WebSocketClientCommand, List<PermanentCallback>>();
        private IClientWebSocket clientWebSocket_;
        private WebSocketStatus webSocketStatus_;

        private Task envelopeIteratorTask_;
        private CancellationTokenSource tokenSource_ = new CancellationTokenSource();
        /// <summary>
        /// Cancelled by CloseWebSocket to abort pending sends and replaced with a fresh source on
        /// each OpenWebSocket.
        /// </summary>
        private CancellationTokenSource sendAsyCancellationTokenSource_ = new CancellationTokenSource();
        private bool disposed_ = false;
        /// <summary>
        /// Frames queued but not yet consumed; changed only through Interlocked and read with
        /// Volatile because the receive handler, the iterator task and the disconnect handler all
        /// touch it.
        /// </summary>
        private int unhandledMessages_;

        public WebSocketConnection(ILogger logging,
                                   string webSocketUserAgentId,
                                   IScaffoldingFactory scaffoldingFactory)
            : base(logging)
        {
            scaffoldingFactory_ = scaffoldingFactory;
            userAgentId_ = webSocketUserAgentId;
            webSocketMessageService_ = scaffoldingFactory.CreateWebSocketMessageService();
        }

        public event ItemEventHandler<WebSocketStatus> WebSocketStatusChanged;

        /// <summary>
        /// The setter raises WebSocketStatusChanged on every assignment, even when the value is
        /// unchanged, on whichever thread assigns it.
        /// </summary>
        public WebSocketStatus WebSocketStatus
        {
            get
            {
                return webSocketStatus_;
            }

            set
            {
                webSocketStatus_ = value;
                WebSocketStatusChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Returns at once when a client is already connected; otherwise a new client is built and
        /// wired up on each call. Success is reported later by the ServerConnected handler setting
        /// Open; only a failed connect sets Closed here.
        /// </summary>
        public async void OpenWebSocket(System.Net.IPAddress serverAddress, bool useSsl)
        {
            if (clientWebSocket_ != null && clientWebSocket_.Connected)
            {
                Logger.Info("{0} WebSocket already connected.", userAgentId_);
                return;
            }

            // A previous close cancelled the old source, so without a fresh one every send would
            // get an already cancelled token.
            sendAsyCancellationTokenSource_ = new CancellationTokenSource();
            string scheme = useSsl ? "wss" : "ws";
            // TLS selects wss on port 3123, plain ws uses port 3122.
            int port = useSsl ? 3123 : 3122;
            // IPv6 literals must be in square brackets inside a URI; IPv4 addresses are used as
            // they are.
            string address = serverAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                ? $"{serverAddress}"
                : $"[{serverAddress}]";
            var uri = new Uri($"{scheme}://{address}:{port}/a5/");

            clientWebSocket_ = scaffoldingFactory_.CreateWatsonWebSocketClient(uri);
            clientWebSocket_.EnableStatistics = false;
            clientWebSocket_.AcceptInvalidCertificates = true;
            clientWebSocket_.KeepAliveInterval = 30;
            clientWebSocket_.ConfigureOptions((ClientWebSocketOptions options) =>
            {
                options.AddSubProtocol("access5");
            });
            clientWebSocket_.ServerConnected += ClientWebSocket_ServerConnected;
            clientWebSocket_.ServerDisconnected += ClientWebSocket_ServerDisconnected;
            clientWebSocket_.MessageReceived += ClientWebSocket_MessageReceived;

            InitMessageReceivedTask();

            Logger.Info("{0} WebSocket: open to connection to '{1}'", userAgentId_, uri);
            // Awaits the connect with a timeout argument of 15; a false result ends in the Closed
            // status below.
            var connectResult = await clientWebSocket_.StartWithTimeoutAsync(15);

            if (connectResult)
            {
                return;
            }

            Logger.Info("{0} no server found.", userAgentId_);
            WebSocketStatus = WebSocketStatus.Closed;
        }

        /// <summary>
        /// Does nothing when there is no client or the client already reports not connected.
        /// Otherwise it cancels pending sends and the iterator, waits for the iterator task, then
        /// stops the client, detaches the handlers, disposes it and sets Closed.
        /// </summary>
        public async void CloseWebSocket()
        {
            if (clientWebSocket_ != null && !clientWebSocket_.Connected)
            {
                Logger.Info("{0} WebSocket already disconnected.", userAgentId_);
                return;
            }

            if (clientWebSocket_ == null)
            {
                return;
            }

            Logger.Info("{0} closing WebSocket.", userAgentId_);

            await Task.Factory.StartNew(() =>
            {
                sendAsyCancellationTokenSource_.Cancel(false);

                Logger.Trace("Cancelling message iterator task.");
                tokenSource_.Cancel(true);
                Thread.Sleep(25);
                envelopeIteratorTask_.Wait();
            });

            Thread.Sleep(25);

            if (clientWebSocket_ != null)
            {
                await clientWebSocket_?.StopAsync();
                clientWebSocket_.ServerConnected -= ClientWebSocket_ServerConnected;
                clientWebSocket_.ServerDisconnected -= ClientWebSocket_ServerDisconnected;
                clientWebSocket_.MessageReceived -= ClientWebSocket_MessageReceived;
                clientWebSocket_.Dispose();
            }

            WebSocketStatus = WebSocketStatus.Closed;
        }

        /// <summary>
        /// Serializes the envelope and sends it as one text frame with the current send token; a
        /// missing client or failed serialization only logs and returns. The optional callback is
        /// registered before sending so a quick reply already finds it; if the Guid already has a
        /// callback, the new one is not kept, a warning is logged and the message is still sent.
        /// </summary>
        public async void SendMessage(Envelope envelope, ReceivedEnvelopeCallbackDelegate temporaryReceivedEnvelopeCallbackDelegate = null)
        {
            // Reads the field once so the null check and the send use the same client even if
            // OpenWebSocket replaces it meanwhile.
            var clientWebSocket = clientWebSocket_;
            if (clientWebSocket == null)
            {
                Logger.Warn("WebSocket is not open, message not sent.");
                return;
            }

            if (!webSocketMessageService_.CreateSendMessage(envelope, out string messageString))
            {
                Logger.Error("Unable to generate json message from envelope with id '{0}' and command '{1}'", envelope.Meta.Guid, envelope.Meta.Command);
                return;
            }

            if (temporaryReceivedEnvelopeCallbackDelegate != null && !temporaryCallbackDictionary_.TryAdd(envelope.Meta.Guid, temporaryReceivedEnvelopeCallbackDelegate))
            {
                Logger.Warn("Unable to register temporary callback for [{0} / {1}]", envelope.Meta.Guid, envelope.Meta.Command);
            }

            Logger.Trace("Sending message: [{0} / {1}]", envelope.Meta.Guid, envelope.Meta.Command);

            if (!await clientWebSocket.SendAsync(messageString, System.Net.WebSockets.WebSocketMessageType.Text, sendAsyCancellationTokenSource_.Token))
            {
                Logger.Warn("Failed to send message!");
            }
        }

        /// <summary>
        /// Appends each callback to the list for its command, creating the list on first use;
        /// registering the same callback twice makes it run twice per matching message.
        /// </summary>
        public void RegisterCallback(params PermanentCallback[] permanentCallbacks)
        {
            foreach (PermanentCallback permanentCallback in permanentCallbacks)
            {
                if (permanentCallbackDictionary_.TryGetValue(permanentCallback.Command, out List<PermanentCallback> registeredCallbacks))
                {
                    registeredCallbacks.Add(permanentCallback);
                }
                else
                {
                    permanentCallbackDictionary_.TryAdd(permanentCallback.Command, new List<PermanentCallback> { permanentCallback });
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once; later calls stop at the disposed flag. The iterator is cancelled and waited
        /// for first, with AggregateException from a cancelled task swallowed, so nothing consumes
        /// the queue after it is disposed.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (disposed_)
            {
                return;
            }

            if (dispose)
            {
                tokenSource_?.Cancel();
                try
                {
                    envelopeIteratorTask_?.Wait();
                }
                catch (AggregateException)
                {
                }

                incomingMessages_?.Dispose();
                tokenSource_?.Dispose();
                clientWebSocket_?.Dispose();
                sendAsyCancellationTokenSource_?.Dispose();
                envelopeIteratorTask_?.Dispose();
            }

            disposed_ = true;
        }

        /// <summary>
        /// After the wait of up to 1000 ms the status is set even if messages are still queued; the
        /// lock then only keeps it from overlapping a message being dispatched.
        /// </summary>
        private void ClientWebSocket_ServerDisconnected(object sender, EventArgs e)
        {
            Logger.Trace("{0} WebSocket: server ist disconnected.", userAgentId_);
            // The messages received before the close (such as ClientClose) are handled first.
            SpinWait.SpinUntil(() => Volatile.Read(ref unhandledMessages_) == 0, 1000);
            lock (locker_)
            {
                WebSocketStatus = WebSocketStatus.Closed;
            }
        }

        private void ClientWebSocket_ServerConnected(object sender, EventArgs e)
        {
            Logger.Trace("{0} WebSocket: connected", userAgentId_);
            WebSocketStatus = WebSocketStatus.Open;
        }

#pragma warning disable IDE0060 // Nicht verwendete Parameter entfernen
        private void ClientWebSocket_MessageReceived(object sender, WebSocket.MessageReceivedEventArgs args)
#pragma warning restore IDE0060 // Nicht verwendete Parameter entfernen
        {
            if (args.Data == null)
            {
                Logger.Warn("[{0}] The message from [{1}] did from contain NULL data", userAgentId_, args.IpPort);
                return;
            }

            if (args.Data.Length == 0)
            {
                Logger.Warn("[{0}] The message from [{1}] did not contain any data", userAgentId_, args.IpPort);
                return;
            }

            var receivedMessage = Encoding.UTF8.GetString(args.Data);

            // Counted before the add so the consumer, which decrements after dispatch, cannot take
            // the counter below zero.
            Interlocked.Increment(ref unhandledMessages_);
            if (!incomingMessages_.TryAdd(receivedMessage))
            {
                Logger.Warn("{0} WebSocket: unable to add message to internal list, dropping message of length {1}.", userAgentId_, receivedMessage.Length);
            }
        }

        private void InitMessageReceivedTask()
        {
            // An iterator left from a connection the server closed is ended, so only one drains
            // the queue.
            tokenSource_?.Cancel();
            tokenSource_ = new CancellationTokenSource();
            envelopeIteratorTask_ = Task.Factory.StartNew(() =>
            {
                IterateReceivedMessage(tokenSource_.Token);
            }, tokenSource_.Token);
        }

        /// <summary>
        /// Blocks on the queue until a message arrives or the token is cancelled. Each message is
        /// consumed under the lock, an exception from it is logged instead of ending the loop, and
        /// the counter is decremented either way. Cancellation surfaces as
        /// OperationCanceledException from the enumerator, after which the outer loop sees the
        /// token and exits.
        /// </summary>
        private void IterateReceivedMessage(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    foreach (var msg in incomingMessages_.GetConsumingEnumerable(cancellationToken))
                    {
                        // An item can be taken just as the token is cancelled; the loop then ends
                        // without dispatching it.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        lock (locker_)
                        {
                            Logger.Trace("[{0}] Consuming message of length {1}", userAgentId_, msg.Length);
                            try
                            {
                                ConsumeIncomingMessage(msg);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex, "[{0}] Failed to consume message of length {1}", userAgentId_, msg.Length);
                            }
                            Interlocked.Decrement(ref unhandledMessages_);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Trace("Receive operation has been cancelled.");
                }
            }

            Logger.Debug("{0} WebSocket: iterator task stopped", userAgentId_);
        }

        /// <summary>
        /// Deserializes once, checks every permanent callback of the command, then removes and
        /// invokes the one-shot callback for the Guid; the failure flag is passed on to callbacks
        /// rather than stopping dispatch.
        /// </summary>
        private void ConsumeIncomingMessage(string message)
        {
            var createResult = webSocketMessageService_.DeserializeEnvelope(message);

            var hasTargetCallback = false;
            // Finding the command's list counts as handled even if no detailed callback matches,
            // so the warning below appears only when neither kind of callback exists.
            if (permanentCallbackDictionary_.TryGetValue(createResult.ClientCommand, out List<PermanentCallback> registeredCallbacks))
            {
                hasTargetCallback = true;
                foreach (var callbackEntry in registeredCallbacks)
                {
                    if (callbackEntry.HasDetails == false)
                    {
                        callbackEntry.Callback.Invoke(createResult.Envelope, createResult.HasFailed);
                    }
                    else if (createResult.Target == callbackEntry.CallbackDetails.Target
                          && createResult.Table == callbackEntry.CallbackDetails.Table
                          && createResult.StatePointType == callbackEntry.CallbackDetails.StatePointType)
                    {
                        callbackEntry.Callback.Invoke(createResult.Envelope, createResult.HasFailed);
                    }
                }
            }

            var hasTemporaryCallback = false;
            // The entry is removed before invoking, so a later message with the same Guid no
            // longer reaches it.
            if (temporaryCallbackDictionary_.TryRemove(createResult.Guid, out ReceivedEnvelopeCallbackDelegate temporaryCallback))
            {
                hasTemporaryCallback = true;
                temporaryCallback.Invoke(createResult.Envelope, createResult.HasFailed);
            }

            if (!hasTargetCallback && !hasTemporaryCallback)
            {
                Logger.Warn("No callback found for command [{0}]", createResult.ClientCommand);
            }
        }
    }
}
