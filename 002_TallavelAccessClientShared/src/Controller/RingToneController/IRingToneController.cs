/*
 * Starts and stops the ring tone; instances come from ICommonsControllerFactory.
 */
namespace Tallavel.Access.ClientShared.Controller.RingToneController
{
  public interface IRingToneController  
  {
    void Start();
    void Stop();
  }
}
