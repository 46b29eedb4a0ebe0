using Tallavel.Access.BusinessLogic;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace ValteTo.Root.ViewModels
{
    /// <summary>
    /// Alarm bar of the softphone's content page.
    /// </summary>
    public class AshtAlarmViewModel : TallavelConnectAlarmBarViewModel
    {
        public AshtAlarmViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons commons)
            : base(businessHandlerFactory, commons)
        {
        }
    }
}
