/*
 * Builds the system functions area, whose pages are created through CreateWorkPageBaseViewModel
 * from a SystemFunctionsWorkPageItem value. Call rerouting and door functions come from the
 * concierge view model factory, and the do-not-disturb page comes from the shared factory's away
 * page. The constructor passes CallRerouting to InitWorkItems.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.Concierge.ViewModels.SystemFunctions
{
    public sealed class SystemFunctionsWorkPageViewModel : WorkPageBaseViewModel<SystemFunctionsWorkPageItem>
    {
        #region Private Fields

        private readonly IAscViewModelFactory              ascViewModelFactory_;
        private readonly IClientSharedViewModelFactory     clientSharedViewModelFactory_;

        #endregion

        #region Construction

        public SystemFunctionsWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IAscViewModelFactory ascViewModelFactory,
                                                IClientSharedViewModelFactory clientSharedViewModelFactory)
            : base(logger, dispatcher)
        {
            ascViewModelFactory_              = ascViewModelFactory;
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;

            // Both factories are assigned before this call, so any page creation it triggers finds
            // them set.
            InitWorkItems(SystemFunctionsWorkPageItem.CallRerouting);
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public override string DisplayName
        {
            get => nameof(SystemFunctionsWorkPageViewModel);
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(SystemFunctionsWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case SystemFunctionsWorkPageItem.CallRerouting:
                    return ascViewModelFactory_.CreateCallReroutingPageWorkItemViewModel();

                case SystemFunctionsWorkPageItem.DoorFunctions:
                    return ascViewModelFactory_.CreateDoorFunctionsPageWorkItemViewModel();

                case SystemFunctionsWorkPageItem.DoNotDisturb:
                    return clientSharedViewModelFactory_.CreateAwayWorkItemPageViewModel();

                default:
                    // Any enum value without a case here throws instead of returning a page.
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }

        #endregion
    }
}
