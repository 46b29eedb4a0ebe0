/*
 * Implements the log-flush helper by flushing all NLog targets.
 */
using Tallavel.Access.ClientShared.Miscellaneous;

namespace Tallavel.Access.Concierge.Miscellaneous
{
    internal sealed class LogManagerHelperImplementation : ILogManagerHelper
    {
        public void FlushLogs()
        {
            NLog.LogManager.Flush();
        }
    }
}
