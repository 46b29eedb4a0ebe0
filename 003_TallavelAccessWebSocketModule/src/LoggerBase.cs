/*
 * Holds the logger passed to derived constructors, readable only by subclasses.
 */
using Ninject.Extensions.Logging;

namespace Tallavel.Access.WebSocketModule
{
    public abstract class LoggerBase
    {
        protected LoggerBase(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }
    }
}
