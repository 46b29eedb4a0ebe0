using Tallavel.Access.BusinessLogic;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace ValteTo.Root.ViewModels
{
    /// <summary>
    /// Status bar of the softphone window (do-not-disturb, forwarding, logout, help).
    /// </summary>
    public class ValteToStatusBarViewModel : TallavelConnectStatusBarViewModel
    {
        public ValteToStatusBarViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler)
            : base(businessHandlerFactory, applicationStateHandler)
        {
        }
    }
}
