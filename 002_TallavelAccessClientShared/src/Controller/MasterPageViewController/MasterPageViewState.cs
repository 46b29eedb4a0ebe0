/*
 * States of the master page state machine; None is the initial state, held until Start fires
 * ApplicationStart.
 */
namespace Tallavel.Access.ClientShared.Controller.MasterPageViewController
{
  public enum MasterPageViewState
  {
    None = 0,
    Initializing,
    AwaitingUpdateCheckCompletion,
    UserLogOnData,
    Running,
    Disconnecting,
    Stopped,
    AwaitingServerAvailable
  }
}
