/*
 * Exposes a single call that flushes buffered log output.
 */
namespace Tallavel.Access.ClientShared.Miscellaneous
{
  public interface ILogManagerHelper
  {
    void FlushLogs();
  }
}
