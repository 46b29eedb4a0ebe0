/*
 * A work page for system functions whose items the base class builds on demand through
 * CreateWorkPageBaseViewModel. The call rerouting item comes from the client's own factory and the
 * away item from the shared factory, so each factory supplies the view models it binds.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.Client.ViewModels.SystemFunctions
{
    public class SystemFunctionsWorkPageViewModel : WorkPageBaseViewModel<SystemFunctionsWorkPageItem>
    {
        private readonly IAshtViewModelFactory ashtViewModelFactory_;
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public SystemFunctionsWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IAshtViewModelFactory ashtViewModelFactory, IClientSharedViewModelFactory clientSharedViewModelFactory )
            : base(logger, dispatcher)
        {
            ashtViewModelFactory_ = ashtViewModelFactory;
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;
            // Registers CallRerouting as this page's work item. The Away case below is built only
            // when it is requested.
            InitWorkItems(SystemFunctionsWorkPageItem.CallRerouting);
        }

        public override string DisplayName => nameof (SystemFunctionsWorkPageViewModel);

        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(SystemFunctionsWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case SystemFunctionsWorkPageItem.CallRerouting:
                    return ashtViewModelFactory_.CreateCallReroutingPageWorkItemViewModel();
                case SystemFunctionsWorkPageItem.Away:
                    return clientSharedViewModelFactory_.CreateAwayWorkItemPageViewModel();
                default:
                    // Any value without a case, including an undefined numeric enum value, throws
                    // here instead of returning null.
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }
    }
}
