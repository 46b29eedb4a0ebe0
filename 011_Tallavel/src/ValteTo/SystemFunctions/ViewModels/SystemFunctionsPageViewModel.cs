/*
 * Builds the system functions page from two child pages. The forwarding page comes from the
 * IAshtViewModelFactory and is added first, then the do-not-disturb page from the common factory.
 */
using System;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.SystemFunctions.ViewModels;

namespace ValteTo.SystemFunctions.ViewModels
{
    public class SystemFunctionsPageViewModel : Tallavel.Access.Commons.SystemFunctions.ViewModels.SystemFunctionsPageViewModel
    {
        public SystemFunctionsPageViewModel(
            ICommonViewModelFactory commonViewModelFactory,
            IAshtViewModelFactory ashtViewModelFactory)
        {
            // Both factories are checked first, so a null argument throws before either page is
            // added here.
            if (ashtViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(ashtViewModelFactory));
            }

            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(commonViewModelFactory));
            }

            this.Pages.Add(ashtViewModelFactory.CreateSystemFunctionsForwardingViewModel());
            this.Pages.Add(commonViewModelFactory.CreateSystemFunctionsDoNotDisturbViewModel());
        }
    }
}
