/*
 * Carries one received WebSocket frame as raw bytes, together with the sender's IpPort string and
 * the message type, which is Text unless the internal constructor is given another.
 */
using System;
using System.Net.WebSockets;

namespace Tallavel.Access.WebSocketModule.Scaffolding.WebSocket
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string IpPort { get; }
        public byte[] Data { get; }
        public WebSocketMessageType MessageType { get; }

        internal MessageReceivedEventArgs(string ipPort, byte[] data, WebSocketMessageType messageType = WebSocketMessageType.Text)
        {
            IpPort = ipPort;
            Data = data;
            MessageType = messageType;
        }
    }
}
