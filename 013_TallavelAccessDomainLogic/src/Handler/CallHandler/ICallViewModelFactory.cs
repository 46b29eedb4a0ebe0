using Tallavel.Access.WebSocketModule.Services.TelephonyService;

namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// Creates the view model of a call field entry; the kernel implements it (ToFactory).
    /// </summary>
    public interface ICallViewModelFactory
    {
        CallViewModel CreateCallViewModel(CallFieldEntry callFieldEntry);
    }
}
