using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Services.ServerStatusCheckerService
{
  /// <summary>
  /// Waits for a lost server to come back. The check opens a TCP connection to the server's
  /// WebSocket port (3123, or 3122 when secure communication is disabled), the port the next
  /// log-on uses. Steps: StartScatter waits a random part of WaitTime, so that the clients of a
  /// restarted server do not all return at once; ServerCheck tries to connect within TimeOut;
  /// WaitForNextServerCheck waits WaitTime before the next try; ServerCleanUp ends the check once
  /// the server answered and raises ServerAvailabilityChanged, once per StartServerCheck.
  /// </summary>
  internal class ServerStatusCheckerServiceImplementation : LoggingBase, IServerStatusCheckerService
  {
    private const int SecureWebSocketPort = 3123;
    private const int WebSocketPort       = 3122;

    private readonly object                  gate_   = new object();
    private readonly Random                  random_ = new Random();
    private readonly AppCommons              appCommons_;
    private          CancellationTokenSource checkCancellation_;
    private          ServerStatusCheckStep   step_;

    public ServerStatusCheckerServiceImplementation(ILogger loggerParam, AppCommons appCommons)
      : base(loggerParam)
    {
      appCommons_ = appCommons;
    }

    public event EventHandler ServerAvailabilityChanged;

    public TimeSpan TimeOut  { get; set; } = TimeSpan.FromSeconds(3);

    public TimeSpan WaitTime { get; set; } = TimeSpan.FromSeconds(5);

    public bool IsServerAvailable { get; private set; }

    /// <summary>
    /// A check already running is replaced by the new one.
    /// </summary>
    public void StartServerCheck(IPAddress serverIpAddress)
    {
      CancellationTokenSource cancellation;
      lock (gate_)
      {
        checkCancellation_?.Cancel();
        checkCancellation_?.Dispose();
        checkCancellation_ = cancellation = new CancellationTokenSource();
        IsServerAvailable  = false;
      }

      var port = appCommons_.CommandLine.DisableSecureCommunication ? WebSocketPort : SecureWebSocketPort;
      Logger.Info("Starting server check of '{0}:{1}'", serverIpAddress, port);
      _ = Task.Run(() => RunServerCheckAsync(new IPEndPoint(serverIpAddress, port), cancellation.Token));
    }

    public void StopServerCheck()
    {
      lock (gate_)
      {
        if (checkCancellation_ == null)
          return;
        Logger.Info("Stopping server check");
        checkCancellation_.Cancel();
        checkCancellation_.Dispose();
        checkCancellation_ = null;
      }
    }

    public void Dispose()
    {
      StopServerCheck();
    }

    private async Task RunServerCheckAsync(IPEndPoint server, CancellationToken cancellation)
    {
      try
      {
        step_ = ServerStatusCheckStep.StartScatter;
        await Task.Delay(TimeSpan.FromMilliseconds(random_.Next(0, (int)WaitTime.TotalMilliseconds + 1)), cancellation).ConfigureAwait(false);

        while (true)
        {
          step_ = ServerStatusCheckStep.ServerCheck;
          if (await IsReachableAsync(server, cancellation).ConfigureAwait(false))
            break;

          step_ = ServerStatusCheckStep.WaitForNextServerCheck;
          await Task.Delay(WaitTime, cancellation).ConfigureAwait(false);
        }

        step_ = ServerStatusCheckStep.ServerCleanUp;
        lock (gate_)
        {
          // A check stopped or replaced meanwhile reports nothing.
          if (cancellation.IsCancellationRequested)
            return;
          checkCancellation_.Dispose();
          checkCancellation_ = null;
          IsServerAvailable  = true;
        }

        Logger.Info("Server '{0}' is available again", server);
        ServerAvailabilityChanged?.Invoke(this, EventArgs.Empty);
      }
      catch (OperationCanceledException)
      {
        Logger.Debug("Server check of '{0}' stopped in step '{1}'", server, step_);
      }
      finally
      {
        step_ = ServerStatusCheckStep.None;
      }
    }

    private async Task<bool> IsReachableAsync(IPEndPoint server, CancellationToken cancellation)
    {
      using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
      using (var client = new TcpClient(server.AddressFamily))
      {
        timeout.CancelAfter(TimeOut);
        try
        {
          await client.ConnectAsync(server, timeout.Token).ConfigureAwait(false);
          return true;
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
          Logger.Debug("Server '{0}' did not answer within {1}", server, TimeOut);
          return false;
        }
        catch (SocketException e)
        {
          Logger.Debug("Server '{0}' not reachable: {1}", server, e.SocketErrorCode);
          return false;
        }
      }
    }
  }
}
