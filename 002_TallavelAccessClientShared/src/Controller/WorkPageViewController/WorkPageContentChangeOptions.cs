namespace Tallavel.Access.ClientShared.Controller.WorkPageViewController
{
  /// <summary>
  /// Extra data for a work page change, read by the page the change targets. Derived options carry
  /// what a particular page needs, e.g. JournalWorkPageContentOptions.
  /// </summary>
  public class WorkPageContentChangeOptions
  {
    protected WorkPageContentChangeOptions(WorkPageContent target)
    {
      Target = target;
    }

    /// <summary>
    /// The work page these options are meant for.
    /// </summary>
    public WorkPageContent Target { get; }
  }
}
