/*
 * Hosts the automation work page, which has a single work item type. The constructor registers
 * AutomationItems, and the factory method builds its view model through the injected factory.
 */
namespace Tallavel.Access.ClientShared.ViewModels.Automation
{
    using System;
    using System.Windows.Threading;

    using Ninject.Extensions.Logging;

    using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

    public sealed class AutomationWorkPageViewModel : WorkPageBaseViewModel<AutomationWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public AutomationWorkPageViewModel(
            ILogger logger,
            Dispatcher dispatcher,
            IClientSharedViewModelFactory clientSharedViewModelFactory,
            IMessageManager messageManager) : base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;

            InitWorkItems(AutomationWorkPageItem.AutomationItems);
        }

        public override string DisplayName => nameof(AutomationWorkPageViewModel);

        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(AutomationWorkPageItem requestedViewModel)
        {
            if (requestedViewModel == AutomationWorkPageItem.AutomationItems)
            {
                return clientSharedViewModelFactory_.CreateAutomationWorkItemViewModel();
            }

            // Any other item value is rejected, since only AutomationItems has a view model here.
            throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
        }
    }
}
