using System.Windows.Threading;
using Tallavel.Access.DomainLogic.ComponentModel;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Controller.ScreenSaverController
{
  /// <summary>
  /// Keeps the display and the system awake while the user is logged on, through
  /// SetThreadExecutionState. Windows keeps that state per thread, and the session events that ask
  /// for it arrive on worker threads, so both calls run on the UI thread, which lives as long as
  /// the application.
  /// </summary>
  internal class ScreenSaverControllerImplementation : LoggingBase, IScreenSaverController
  {
    private readonly Dispatcher dispatcher_;

    public ScreenSaverControllerImplementation(ILogger loggerParam, Dispatcher dispatcher)
      : base(loggerParam)
    {
      dispatcher_ = dispatcher;
    }

    public void DisableScreenSaver()
    {
      Logger.Info("Suspending the screen saver");
      SetExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
    }

    public void EnableScreenSaver()
    {
      Logger.Info("Restoring the screen saver");
      SetExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
    }

    private void SetExecutionState(EXECUTION_STATE state)
    {
      var previousState = dispatcher_.Invoke(() => NativeMethods.SetThreadExecutionState(state));

      // Zero is the failure value of the call.
      if (previousState == 0)
      {
        Logger.Warn("Unable to set the thread execution state '{0}'", state);
      }
    }
  }
}
