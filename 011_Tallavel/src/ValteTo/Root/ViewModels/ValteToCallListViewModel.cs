using Tallavel.Access.BusinessLogic;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace ValteTo.Root.ViewModels
{
    /// <summary>
    /// Call list of the softphone's content page; the content page hands the same instance to the
    /// widget when the view switches.
    /// </summary>
    public class ValteToCallListViewModel : TallavelConnectCallListViewModel
    {
        public ValteToCallListViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
            : base(businessHandlerFactory, appCommons)
        {
        }
    }
}
