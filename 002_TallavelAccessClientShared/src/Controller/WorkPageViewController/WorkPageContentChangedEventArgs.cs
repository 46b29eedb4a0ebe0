using System;

namespace Tallavel.Access.ClientShared.Controller.WorkPageViewController
{
  /// <summary>
  /// Raised by IWorkPageViewController after the current work page changed; Item is the new
  /// content, Options what the requester passed along (null when nothing).
  /// </summary>
  public class WorkPageContentChangedEventArgs : EventArgs
  {
    private WorkPageContentChangedEventArgs(WorkPageContent item, WorkPageContentChangeOptions options)
    {
      Item    = item;
      Options = options;
    }

    public WorkPageContent              Item       { get; }

    public WorkPageContentChangeOptions Options    { get; }

    public bool                         HasOptions => Options != null;

    public static WorkPageContentChangedEventArgs Create(WorkPageContent item, WorkPageContentChangeOptions options = null)
    {
      return new WorkPageContentChangedEventArgs(item, options);
    }
  }
}
