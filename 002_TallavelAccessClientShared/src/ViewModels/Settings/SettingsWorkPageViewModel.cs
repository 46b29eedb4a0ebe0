/*
 * Base for settings work pages. It maps each requested settings item to a work item view model
 * built by the view model factory. Only the Communication item is supported.
 */
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Ninject.Extensions.Logging;
using System;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
    public abstract class SettingsWorkPageViewModel : WorkPageBaseViewModel<SettingsWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;
        
        protected SettingsWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IClientSharedViewModelFactory clientSharedViewModelFactory)
        : base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;
        }

        public override string DisplayName => "SettingsWorkPageViewModel";
        
        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(SettingsWorkPageItem requestedViewModel)
        {
            WorkItemPageBaseViewModel workItem;

            if (requestedViewModel == SettingsWorkPageItem.Communication)
            {
                workItem = clientSharedViewModelFactory_.CreateCommunicationSettingsWorkItemPageViewModel();
            }
            else
            {
                // Any other item throws at once, with the item's value in the exception, instead
                // of returning no work item.
                throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }

            return workItem;
        }
    }
}
