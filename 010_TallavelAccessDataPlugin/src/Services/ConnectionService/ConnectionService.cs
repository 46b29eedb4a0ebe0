/*
 * Runs the login sequence for an AccessUser over its WebSocket and reports the outcome through
 * three events. Connect works on a background task: it registers the user in the shared socket
 * container, opens the socket with up to three timed attempts, and waits for the server's hello.
 * It then sends a login envelope that carries a SHA-256 hash of the session id followed by the
 * password. Later steps arrive as ConnectionServiceMessage objects from the message aggregator.
 * HandleMessage releases the hello wait, asks for client info after a successful login, and raises
 * ConnectionSuccessful when that info arrives, or ConnectionFailed or ConnectionCancelled
 * otherwise. The container's socket dictionary and current culture are shared state.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.Services.ConnectionService
{
  internal class ConnectionService : ServiceBase, IConnectionService
  {
    /// <summary>
    /// Milliseconds to wait for the hello after the socket opens. It is used only when the user has
    /// no SessionId yet.
    /// </summary>
    public int ConnectTimeout { get; set; } = 30000;
    /// <summary>
    /// Milliseconds each open attempt waits for the wrapper's signal before it counts as a timeout.
    /// </summary>
    public int ServerConnectTimeout { get; set; } = 2500;
    public ConnectionService([NotNull] IWebSocketContainer webSocketContainer,
      [NotNull] IMessageAggregator messageAggregator,
      [NotNull] JsonService.IJsonService jsonService) : base(webSocketContainer, jsonService)
    {
      Logger.Trace("ConnectionService starting");
      // This subscription is what routes ConnectionServiceMessage instances to HandleMessage,
      // including the hello that releases the wait in Connect.
      messageAggregator.Subscribe<ConnectionServiceMessage>(this);
    }

    public event EventHandler<ConnectionEventArgs> ConnectionSuccessful;
    public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
    public event EventHandler<ConnectionCancelledEventArgs> ConnectionCancelled;

    public CultureInfo CurrentCulture => WebSocketContainer.CurrentCulture;

    public void AddAccessUser(AccessUser accessUser)
    {
      WebSocketContainer.AddAccessUser(accessUser);
    }

    public void Connect(AccessUser accessUser)
    {
      // Connect returns at once. Success or failure reaches the caller only through the events,
      // raised from this task or from the code that handles aggregator messages.
      Task.Factory.StartNew(() =>
      {
        AddAccessUser(accessUser);

        // The lookup depends on AddAccessUser having stored an entry for this user. The key is
        // matched by AccessUser equality, which means by Id.
        var webSocketWrapper = WebSocketContainer.WebSocketDictionary[accessUser];
        var tryCount = 0;
        // Each timed-out attempt raises tryCount by one and pauses 500 ms, and a signalled attempt
        // sets tryCount to 255 to end the loop. Three timeouts leave tryCount at 3, so giving up
        // takes at least 3 × (2500 + 500) ms = 9 s.
        do
        {
          webSocketWrapper.Connect(accessUser.ReceiveBufferSize);
          // Resets the signal before waiting, so a signal left over from an earlier step cannot
          // end this wait.
          webSocketWrapper.SignalReset();
          if (!webSocketWrapper.WaitOrTimeout(ServerConnectTimeout))
          {
            Logger.Warn("Unable to connect to an Access server, the connection timed out.");
            tryCount++;
            Task.Delay(500).Wait();
            Logger.Info("Trying again...");
          }
          else
          {
            tryCount = 255;
          }
        } while (tryCount < 3);

        // Success is decided by the socket state, not by the loop outcome. A socket that signalled
        // but is not Open still fails with ServerUnreachable.
        if (webSocketWrapper.WebSocketState != WebSocket4Net.WebSocketState.Open)
        {
          Logger.Warn("Unable to open a WebSocket to the given server.");
          OnConnectionFailed(ConnectionFailedEventArgs.Create(accessUser.Id,
            ConnectionFailedCause.ServerUnreachable));
          return;
        }

        Logger.Info("WebSocket is open, waiting for server hello...");

        // A user who already has a SessionId skips the hello wait and logs in straight away.
        // Otherwise the wait ends when HandleMessage calls SignalReceived for HelloReceived, or it
        // times out after ConnectTimeout.
        if (string.IsNullOrEmpty(accessUser.SessionId))
        {
          webSocketWrapper.SignalReset();
          if (!webSocketWrapper.WaitOrTimeout(ConnectTimeout))
          {
            Logger.Warn("...no hello received from server.");
            OnConnectionFailed(ConnectionFailedEventArgs.Create(accessUser.Id,
              ConnectionFailedCause.NoProtocolResponse));
            return;
          }
        }

        Logger.Info("Hello received, trying to login...");

        // Language carries the two-letter ISO code of the container's culture, for example "de"
        // for de-CH. The password is not sent as entered: CreatePasswordHash combines it with the
        // session id first.
        var loginEnvelope = new GenericEnvelope<MetaContent, DataContentClient>
        {
          Meta = new MetaContent
          {
            Command = MetaCommand.Client__Login,
            Session = accessUser.SessionId,
            Language = WebSocketContainer.CurrentCulture.TwoLetterISOLanguageName
          },
          Data = new DataContentClient
          {
            SessionId = accessUser.SessionId,
            Account = accessUser.UserName,
            Password = CreatePasswordHash(accessUser.SessionId, accessUser.Password)
          }
        };

        var jsonString = JsonService.Serialize(loginEnvelope);

        // No reply is awaited here. The login result comes back to HandleMessage as a
        // LoginSuccessful or InvalidCredentials message.
        webSocketWrapper.SendEnvelope(jsonString);
      });
    }

    /// <summary>
    /// Only the check for an unknown user runs on the caller's thread and can throw there. The
    /// disconnect itself runs on a background task.
    /// </summary>
    public void Disconnect(AccessUser accessUser)
    {
      if (!WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
      {
        Logger.Warn($"Unable to find the given AccessUser '{accessUser.Id}' in the internal listing");
        throw new AccessUserNotFoundException();
      }

      Task.Factory.StartNew(() =>
      {
        var webSocket = WebSocketContainer.WebSocketDictionary[accessUser];

        if (!webSocket.AccessUser.IsConnected)
        {
          Logger.Debug($"AccessUser '{accessUser.Id}' is already disconnected.");
        }

        Logger.Info($"Disconnecting from '{accessUser.Id}' from server '{accessUser.Server}'");
        webSocket.Disconnect();
      });
    }

    public void SetCulture(CultureInfo cultureInfo)
    {
      WebSocketContainer.CurrentCulture = cultureInfo;
    }

    /// <summary>
    /// Messages of any other type are ignored. Each listed content value maps to one action on the
    /// wrapper the message came from, and values not listed pass through the switch with no effect.
    /// </summary>
    public override void HandleMessage(BaseServiceMessage serviceMessage)
    {
      if (!(serviceMessage is ConnectionServiceMessage csm))
      {
        return;
      }

      var currentAccessUser = csm.Wrapper.AccessUser;

      var msgContent = csm.MessageContent;
      switch (msgContent)
      {
        // A missing hello and a failed socket are both reported as ServerUnreachable.
        case ConnectionMessageContent.NoHelloReceived:
        case ConnectionMessageContent.WebSocketCouldNotConnect:
          OnConnectionFailed(ConnectionFailedEventArgs.Create(currentAccessUser.Id,
            ConnectionFailedCause.ServerUnreachable));
          break;
        case ConnectionMessageContent.InvalidCredentials:
          OnConnectionFailed(ConnectionFailedEventArgs.Create(currentAccessUser.Id,
            ConnectionFailedCause.InvalidCredentials));
          break;
        case ConnectionMessageContent.HelloReceived:
          // Releases the wait in Connect that is blocked on this wrapper's signal.
          csm.Wrapper.SignalReceived();
          break;
        case ConnectionMessageContent.LoginSuccessful:
          // Second step after login: the client-info request uses the wrapper's SessionId. Success
          // is only announced when the reply returns as ClientInfoReceived.
          var clientInfoEnvelope = new GenericEnvelope<MetaContent, object>
          {
            Meta = new MetaContent
            {
              Command = MetaCommand.Client__Get_Info,
              Session = csm.Wrapper.SessionId,
              Language = WebSocketContainer.CurrentCulture.TwoLetterISOLanguageName
            },
            Data = new object()
          };

          var jsonString = JsonService.Serialize(clientInfoEnvelope);

          csm.Wrapper.SendEnvelope(jsonString);

          break;
        case ConnectionMessageContent.ClientInfoReceived:
          OnConnectionSuccessful(ConnectionEventArgs.Create(currentAccessUser.Id));
          break;
        case ConnectionMessageContent.ServerDisconnect:
          OnConnectionCancelled(ConnectionCancelledEventArgs.Create(currentAccessUser.Id, ConnectionCancelledCause.ServerConnectionLost));
          break;
        case ConnectionMessageContent.ClientDisconnect:
          OnConnectionCancelled(ConnectionCancelledEventArgs.Create(currentAccessUser.Id, ConnectionCancelledCause.AccessUserDisconnected));
          break;
        case ConnectionMessageContent.DuplicateSession:
          OnConnectionCancelled(ConnectionCancelledEventArgs.Create(currentAccessUser.Id, ConnectionCancelledCause.DuplicateSession));
          break;
      }
    }

    protected override void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Copying the delegate into a local first means a handler that unsubscribes between the null
    /// check and the call cannot cause a null invocation.
    /// </summary>
    protected virtual void OnConnectionSuccessful(ConnectionEventArgs e)
    {
      var handler = ConnectionSuccessful;
      Logger.Trace("Invoking ConnectionSuccessful event");
      handler?.Invoke(this, e);
    }

    protected virtual void OnConnectionFailed(ConnectionFailedEventArgs e)
    {
      var handler = ConnectionFailed;
      Logger.Trace("Invoking ConnectionFailed event");
      handler?.Invoke(this, e);
    }

    protected virtual void OnConnectionCancelled(ConnectionCancelledEventArgs e)
    {
      var handler = ConnectionCancelled;
      Logger.Trace("Invoking ConnectionCancelled event");
      handler?.Invoke(this, e);
    }

    /// <summary>
    /// Builds the hex string of the SHA-256 hash of the UTF-8 bytes of sessionId followed by
    /// password. Each of the 32 hash bytes becomes two upper-case hex digits, for example byte 10
    /// becomes "0A", so the result has 64 characters.
    /// </summary>
    private static string CreatePasswordHash(string sessionId, string password)
    {
      using (var sha256 = System.Security.Cryptography.SHA256.Create())
      {
        var sha256Key = Encoding.UTF8.GetBytes(sessionId + password);
        var sha256Hash = sha256.ComputeHash(sha256Key);

        var sBuilder = new StringBuilder();
        foreach (var t in sha256Hash)
        {
          sBuilder.Append(string.Format("{0:X2}", t));
        }

        return sBuilder.ToString();
      }
    }
  }
}
