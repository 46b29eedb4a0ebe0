/*
 * Backs the page shown while disconnecting. It adds no state, only a display name, a version
 * string for display, and a validation that always passes.
 */
using System.Windows.Threading;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Localization;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    public class DisconnectingMainPageViewModel : MainPageViewModel
    {
        public DisconnectingMainPageViewModel(ILogger loggerParam, AppCommons appCommons, Dispatcher dispatcher)
        : base(loggerParam, appCommons, dispatcher)
        {}
        
        public override string DisplayName => "DisconnectingMainPageViewModel";

        public static string VersionInfo => "v " + Utils.GetApplicationVersion(false);
        
        public override bool IsValid()
        {
            return true;
        }
    }
}
