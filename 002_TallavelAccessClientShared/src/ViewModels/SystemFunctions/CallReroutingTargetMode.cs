/*
 * Three rerouting targets; Internal is zero, so it is the default.
 */
namespace Tallavel.Access.ClientShared.ViewModels.SystemFunctions
{
  public enum CallReroutingTargetMode
  {
    Internal,
    External,
    VoiceMail,
  }
}
