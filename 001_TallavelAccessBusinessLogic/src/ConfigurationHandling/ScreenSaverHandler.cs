using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    /// <summary>
    /// Keeps the display and the system awake while the screen saver is disabled. The execution
    /// state belongs to the calling thread, so both calls are made from the UI thread.
    /// </summary>
    internal class ScreenSaverHandler : IScreenSaverHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public void DisableScreenSaver()
        {
            logger.Info("Suspending screen saver and power saving.");
            if (NativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_SYSTEM_REQUIRED) == 0)
            {
                logger.Warn("Unable to suspend the screen saver.");
            }
        }

        public void EnableScreenSaver()
        {
            logger.Info("Allowing screen saver and power saving again.");
            if (NativeMethods.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS) == 0)
            {
                logger.Warn("Unable to allow the screen saver again.");
            }
        }
    }
}
