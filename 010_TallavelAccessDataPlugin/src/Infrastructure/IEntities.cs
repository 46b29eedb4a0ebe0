using System;
using System.Collections.Generic;
using System.Security.Authentication;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using JetBrains.Annotations;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using WebSocket4Net.Common;

namespace Tallavel.Access.DataPlugin.Infrastructure
{
    /// <summary>
    /// Mirrors the WebSocket4Net socket surface so sockets can be created through IEntitiesFactory
    /// and swapped for another implementation.
    /// </summary>
    public interface IWebSocket
    {
        event EventHandler<DataReceivedEventArgs> DataReceived;
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler Opened;
        event EventHandler Closed;
        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Gets or sets a value indicating whether the WebSocket client should accept the untrusted server certificate.
        /// to accept the untrusted server certificate(default value is false)
        /// </summary>
        /// <value>
        ///		<c>true</c> if [allow untrusted certificate]; otherwise, <c>false</c>.
        /// </value>
        bool AllowUntrustedCertificate { get; set; }

        /// <summary>
        /// Gets or sets the length of the receive buffer.
        /// </summary>
        /// <value>
        /// The length of the receive buffer.
        /// </value>
        int ReceiveBufferSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is no delay; otherwise, <c>false</c>.
        /// </value>
        bool NoDelay { get; set; }

        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        /// <value>
        /// The proxy.
        /// </value>
        [CanBeNull]
        IProxyConnector Proxy { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="WebSocket" /> is handshaked.
        /// </summary>
        /// <value>
        /// <c>true</c> if handshaked; otherwise, <c>false</c>.
        /// </value>
        bool Handshaked { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        WebSocketState State { get; }

        /// <summary>
        /// Gets a value indicating whether [support binary].
        /// </summary>
        /// <value>
        /// <c>true</c> if [support binary]; otherwise, <c>false</c>.
        /// </value>
        bool SupportBinary { get; }

        int AutoSendPingInterval { get; set; }

        /// <summary>
        /// Keep-alive pings; AutoSendPingInterval only matters while this is enabled.
        /// </summary>
        bool EnableAutoSendPing { get; set; }

        /// <summary>
        /// Gets the last active time.
        /// </summary>
        /// <value>
        /// The last active time.
        /// </value>
        DateTime LastActiveTime { get; }
        /// <summary>
        /// WebSocket protocol version the socket negotiates with.
        /// </summary>
        WebSocketVersion Version { get; }
        /// <summary>
        /// May be null; check before use.
        /// </summary>
        [CanBeNull]
        IClientCommandReader<WebSocketCommandInfo> CommandReader { get; }
        /// <summary>
        /// May be null, in which case no local endpoint is set.
        /// </summary>
        [CanBeNull]
        System.Net.EndPoint LocalEndPoint { get; set; }

        /// <summary>
        /// Closes the websocket connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Closes the websocket connection with a status code and closing reason.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="reason">The closing reason.</param>
        /// <exception cref="ArgumentOutOfRangeException">Status code is out of range.</exception>
        void Close(int statusCode, string reason);
        /// <summary>
        /// Closes the websocket connection with a close reason.
        /// </summary>
        /// <param name="reason">The close reason.</param>
        void Close(string reason);

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Opens the websocket connection.
        /// </summary>
        void Open();

        /// <summary>
        /// Sends the specified data over websocket.
        /// </summary>
        /// <param name="segments">The data.</param>
        /// <exception cref="InvalidOperationException"></exception>
        void Send(IList<ArraySegment<byte>> segments);
        /// <summary>
        /// Sends the specified data segment.
        /// </summary>
        /// <param name="data">The data array.</param>
        /// <param name="offset">The offset of the data.</param>
        /// <param name="length">The length of the data.</param>
        /// <exception cref="ArgumentNullException">data</exception>
        /// <exception cref="InvalidOperationException">SendEnabled is false, currently you cannot send any data.</exception>
        void Send(byte[] data, int offset, int length);

        /// <summary>
        /// Sends the specified message over websocket.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="InvalidOperationException"></exception>
        void Send(string message);
    }

    /// <summary>
    /// Ties one socket to one AccessUser and lets a caller block for a reply. Call SignalReset
    /// before sending a request that WaitOrTimeout will await, otherwise a signal left over from an
    /// earlier reply can end the wait at once.
    /// </summary>
    internal interface IWebSocketWrapper
    {
        /// <summary>
        /// Gets the access user.
        /// </summary>
        /// <value>
        /// The access user.
        /// </value>
        AccessUser AccessUser { get; }

        bool IsSocketConnected { get; }

        string SessionId { get; }
        WebSocketState WebSocketState { get; }

        /// <summary>
        /// The receive buffer size is chosen per connection, not fixed by the wrapper's creator.
        /// </summary>
        void Connect(int receiveBufferSize);
        void Disconnect();

        /// <summary>
        /// Blocks the current thread until the message is received that signals the end of the waiting.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to wait.</param>
        /// <returns><c>true</c> if the message was received; otherwise <c>false</c> because the timeout occurred.</returns>
        bool WaitOrTimeout(int milliseconds);

        /// <summary>
        /// Signals the message was received and the end of the waiting. 
        /// </summary>
        void SignalReceived();

        /// <summary>
        /// Signals a reset of the message handler. Sets the state to nonsignaled.
        /// </summary>
        void SignalReset();

        void Dispose();
        /// <summary>
        /// json must not be null.
        /// </summary>
        void SendEnvelope([NotNull] string json);
    }
}
