/*
 * Rotates SIP logs. Init receives the retention days and folder path as in parameters, and Rotate
 * takes no arguments.
 */
namespace Tallavel.Access.ClientShared.Services.SipLogRotateService
{
  public interface ISipLogRotateService
  {
    void Init(in int maxRetainedDays, in string sipLogFolderPath);
    void Rotate();
  }
}
