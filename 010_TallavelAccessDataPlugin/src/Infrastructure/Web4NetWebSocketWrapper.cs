/*
 * Adapts the WebSocket4Net client to the IWebSocket interface. It inherits the library's WebSocket
 * and routes each interface member to the inherited event, property or method of the same name.
 * Code that holds only the interface therefore sees the library's behaviour unchanged, and the
 * wrapper keeps no state of its own. The constructors pass their arguments to the base client. One
 * of them fixes the protocol version to RFC 6455, passes the chosen SSL protocols and converts a
 * buffer size given in kilobytes to bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using WebSocket4Net;
using WebSocket4Net.Common;

namespace Tallavel.Access.DataPlugin.Infrastructure
{
  public class Web4NetWebSocketWrapper : WebSocket, IWebSocket
  {
    public Web4NetWebSocketWrapper(string connectionString, string subProtocol) : base(connectionString, subProtocol) { }
    public Web4NetWebSocketWrapper(string uri, string subProtocol, WebSocketVersion version) : base(uri, subProtocol, version) { }

    /// <summary>
    /// receiveBufferSizeModifier is in kilobytes and is multiplied by 1024, so a value of 64 gives
    /// a 65536-byte receive buffer. Cookies, custom headers, proxy and protocol selection are
    /// passed as null, and user agent and origin as empty strings.
    /// </summary>
    public Web4NetWebSocketWrapper(string connectionString, string subProtocol, SslProtocols sslProtocols, int receiveBufferSizeModifier)
      : base(connectionString, subProtocol, null, null, string.Empty, string.Empty, WebSocketVersion.Rfc6455, null, sslProtocols, receiveBufferSizeModifier * 1024)
    {
      Security.AllowUnstrustedCertificate = true;
      Security.AllowCertificateChainErrors = true;
      Security.AllowNameMismatchCertificate = true;
    }

    public Web4NetWebSocketWrapper(string uri, string subProtocol = "", List<KeyValuePair<string, string>> cookies = null, List<KeyValuePair<string, string>> customHeaderItems = null, string userAgent = "", string origin = "", WebSocketVersion version = WebSocketVersion.None, EndPoint httpConnectProxy = null)
      : base(uri, subProtocol, cookies, customHeaderItems, userAgent, origin, version, httpConnectProxy) { }

    /// <summary>
    /// Reads and writes the same Security flag that the SSL constructor sets, so the setting can
    /// still be changed after construction.
    /// </summary>
    public bool AllowUntrustedCertificate
    {
      get => Security.AllowUnstrustedCertificate;
      set => Security.AllowUnstrustedCertificate = value;
    }

    /// <summary>
    /// Re-exposes the inherited command reader as a public property.
    /// </summary>
    public IClientCommandReader<WebSocketCommandInfo> CommandReader => base.CommandReader;

    #region ExplicitMapping

    /// <summary>
    /// The event mappings add and remove handlers on the inherited events. Subscribing through the
    /// interface or through the class therefore reaches the same invocation list.
    /// </summary>
    event EventHandler<DataReceivedEventArgs> IWebSocket.DataReceived
    {
      add => DataReceived += value;
      remove => DataReceived -= value;
    }

    event EventHandler<MessageReceivedEventArgs> IWebSocket.MessageReceived
    {
      add => MessageReceived += value;
      remove => MessageReceived -= value;
    }

    event EventHandler IWebSocket.Opened
    {
      add => Opened += value;
      remove => Opened -= value;
    }

    event EventHandler IWebSocket.Closed
    {
      add => Closed += value;
      remove => Closed -= value;
    }

    event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> IWebSocket.Error
    {
      add => Error += value;
      remove => Error -= value;
    }

    /// <summary>
    /// The property mappings pass gets and sets straight to the inherited members, so a value set
    /// through the interface is visible through the class.
    /// </summary>
    int IWebSocket.ReceiveBufferSize
    {
      get => ReceiveBufferSize;
      set => ReceiveBufferSize = value;
    }

    bool IWebSocket.NoDelay
    {
      get => NoDelay;
      set => NoDelay = value;
    }

    SuperSocket.ClientEngine.IProxyConnector IWebSocket.Proxy
    {
      get => Proxy;
      set => Proxy = value;
    }

    bool IWebSocket.Handshaked => Handshaked;

    WebSocketState IWebSocket.State => State;

    bool IWebSocket.SupportBinary => SupportBinary;

    int IWebSocket.AutoSendPingInterval
    {
      get => AutoSendPingInterval;
      set => AutoSendPingInterval = value;
    }

    bool IWebSocket.EnableAutoSendPing
    {
      get => EnableAutoSendPing;
      set => EnableAutoSendPing = value;
    }

    DateTime IWebSocket.LastActiveTime => LastActiveTime;

    WebSocketVersion IWebSocket.Version => Version;

    EndPoint IWebSocket.LocalEndPoint
    {
      get => LocalEndPoint;
      set => LocalEndPoint = value;
    }

    /// <summary>
    /// Inside the class, a simple name reaches the inherited base overload and not the explicit
    /// interface member. These calls therefore go to WebSocket4Net and do not recurse.
    /// </summary>
    void IWebSocket.Close()
    {
      Close();
    }

    void IWebSocket.Close(int statusCode, string reason)
    {
      Close(statusCode, reason);
    }

    void IWebSocket.Close(string reason)
    {
      Close(reason);
    }

    void IWebSocket.Open()
    {
      Open();
    }

    void IWebSocket.Send(IList<ArraySegment<byte>> segments)
    {
      Send(segments);
    }

    void IWebSocket.Send(byte[] data, int offset, int length)
    {
      Send(data, offset, length);
    }

    void IWebSocket.Send(string message)
    {
      Send(message);
    }
    #endregion ExplicitMapping
  }
}
