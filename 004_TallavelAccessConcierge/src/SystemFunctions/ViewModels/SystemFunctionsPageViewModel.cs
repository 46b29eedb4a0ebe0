/*
 * Builds the system functions page list in a fixed order: forwarding from the concierge factory,
 * then doormatics and do-not-disturb from the common factory.
 */
using System;
using Tallavel.Access.Commons;

namespace Tallavel.Access.Concierge.SystemFunctions.ViewModels
{
    public class SystemFunctionsPageViewModel : Commons.SystemFunctions.ViewModels.SystemFunctionsPageViewModel
    {
        #region ctor

        public SystemFunctionsPageViewModel(IAscViewModelFactory ascViewModelFactory, ICommonViewModelFactory commonViewModelFactory)
        {
            // Both factories are checked before any page is added, so a null argument leaves Pages
            // untouched by this constructor.
            if (ascViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(ascViewModelFactory));
            }

            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(commonViewModelFactory));
            }

            this.Pages.Add(ascViewModelFactory.CreateSystemFunctionsForwardingViewModel());
            this.Pages.Add(commonViewModelFactory.CreateSystemFunctionsDoormaticsViewModel());
            this.Pages.Add(commonViewModelFactory.CreateSystemFunctionsDoNotDisturbViewModel());
        }

        #endregion
    }
}
