/*
 * Wraps a client WebSocket: certificate, statistics and keep-alive settings, connect and
 * disconnect events, message events, start with a timeout, synchronous and asynchronous stop, and
 * sends that return a bool.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.WebSocket
{
    using System;
    using System.Net.WebSockets;
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IClientWebSocket : IDisposable
    {
        bool AcceptInvalidCertificates {
            get; set;
        }

        bool Connected {
            get;
        }

        bool EnableStatistics {
            get; set;
        }

        int KeepAliveInterval {
            get; set;
        }

        Statistics Stats {
            get;
        }

        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        event EventHandler ServerConnected;

        event EventHandler ServerDisconnected;

        /// <summary>
        /// Returns the concrete WatsonWebSocketClient rather than this interface.
        /// </summary>
        WatsonWebSocketClient ConfigureOptions(Action<ClientWebSocketOptions> options);

        /// <summary>
        /// The timeout defaults to 30, and the token defaults to none.
        /// </summary>
        Task<bool> StartWithTimeoutAsync(int timeout = 30, CancellationToken token = default(CancellationToken));

        void Stop();

        Task StopAsync();

        Task<bool> SendAsync(string data,
            WebSocketMessageType msgType = WebSocketMessageType.Text,
            CancellationToken token = default(CancellationToken));
    }
}
