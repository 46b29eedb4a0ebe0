namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
  public enum JournalWorkPageItem
  {
    CallDetailRecord,
    VoiceMailRecord,
    /// <summary>
    /// Missed calls are call detail records, so the shortcut opens that page.
    /// </summary>
    PhoneMissedCallRecord = CallDetailRecord,
  }

  /// <summary>
  /// All searches every column instead of restricting to one.
  /// </summary>
  public enum SearchColumnFilter
  {
    All,
    Name,
    Number,
    Date,
  }
}
