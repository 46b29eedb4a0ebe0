/*
 * None is the zero value, so an unset FeedbackType reads as None.
 */
namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
  public enum FeedbackType
  {
    None,
    AccountName,
    Password,
    Common,
    ServerConnectionLost,
    DuplicateSession,
  }
}
