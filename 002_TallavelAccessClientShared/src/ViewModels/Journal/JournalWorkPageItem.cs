namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
  public enum JournalWorkPageItem
  {
    CallDetailRecord,
    VoiceMailRecord,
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
