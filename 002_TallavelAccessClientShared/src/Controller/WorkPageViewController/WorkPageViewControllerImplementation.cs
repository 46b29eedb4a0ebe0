using System;
using Tallavel.Access.DomainLogic.ComponentModel;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Controller.WorkPageViewController
{
  /// <summary>
  /// Holds the work page the content page shows. The content page, the status bar and the shortcut
  /// bar share one instance: each request is raised, also for the page already current, so options
  /// (e.g. a journal record to preselect) reach a page that is open.
  /// </summary>
  internal class WorkPageViewControllerImplementation : LoggingBase, IWorkPageViewController
  {
    public WorkPageViewControllerImplementation(ILogger loggerParam)
      : base(loggerParam)
    {
    }

    public event EventHandler<WorkPageContentChangedEventArgs> WorkPageContentChanged;

    public WorkPageContent CurrentContent { get; private set; }

    public void ChangeWorkPageContent(WorkPageContent requestedWorkPageContent, WorkPageContentChangeOptions options = null)
    {
      Logger.Debug("Changing work page from '{0}' to '{1}'", CurrentContent, requestedWorkPageContent);
      CurrentContent = requestedWorkPageContent;
      OnWorkPageContentChanged(WorkPageContentChangedEventArgs.Create(requestedWorkPageContent, options));
    }

    protected virtual void OnWorkPageContentChanged(WorkPageContentChangedEventArgs e)
    {
      WorkPageContentChanged?.Invoke(this, e);
    }
  }
}
