/*
 * Carries a switch of the work page to the journal, with the journal page to open and the record
 * to preselect. Create is the only way to build it, and the target content is passed on to the
 * base options.
 */
using System;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;

namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
  /// <summary>
  /// Opens the journal at a given page and preselects a record there (Guid.Empty selects none).
  /// </summary>
  public class JournalWorkPageContentOptions : WorkPageContentChangeOptions
  {
    private JournalWorkPageContentOptions(WorkPageContent target, JournalWorkPageItem targetJournalPage, Guid record)
      : base(target)
    {
      TargetJournalPage = targetJournalPage;
      Record            = record;
    }

    public JournalWorkPageItem TargetJournalPage { get; }

    public Guid                Record            { get; }

    /// <summary>
    /// Both values are stored as given, and neither is checked here.
    /// </summary>
    public static JournalWorkPageContentOptions Create(WorkPageContent target, JournalWorkPageItem targetJournalPage, Guid record = default)
    {
      return new JournalWorkPageContentOptions(target, targetJournalPage, record);
    }
  }
}
