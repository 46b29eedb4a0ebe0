/*
 * Base for domain-logic handlers. It keeps the dispatcher and the shared AppCommons, SessionData
 * and SharedData objects passed to the constructor. Its default Initialize and CleanUp only write
 * a trace entry naming the handler.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using System.Windows.Threading;

namespace Tallavel.Access.DomainLogic.Handler;

public abstract class BaseHandler : LoggingBase, IBaseHandler
{
    protected BaseHandler(ILogger logger, Dispatcher dispatcher, SessionData sessionData, SharedData sharedData,
        AppCommons appCommons) : base(logger)
    {
        Dispatcher = dispatcher;
        SessionData = sessionData;
        SharedData = sharedData;
        AppCommons = appCommons;
    }

    /// <inheritdoc/>
    public AppCommons AppCommons { get; }

    public SessionData SessionData { get; }

    protected SharedData SharedData { get; }

    protected Dispatcher Dispatcher { get; }
    public abstract string DisplayName { get; }

    /// <summary>
    /// Overrides that skip base.Initialize lose only this trace line.
    /// </summary>
    public virtual void Initialize()
    {
        Logger.Trace("Initializing {0}", DisplayName);
    }

    public virtual void CleanUp()
    {
        Logger.Trace("CleanUp {0}", DisplayName);
    }
}
