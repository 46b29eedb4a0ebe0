/*
 * Backs the automation item list page. The list is the automation handler's own collection,
 * refreshed on each page opening. Slider changes and row double-clicks both invert an item's Value
 * through SwitchAutomationItem unless the item is transitioning or read-only. The favorite command
 * flips an item between added to and removed from favorites according to its current IsFavorite,
 * and context menu items come from the injected factory.
 */
namespace Tallavel.Access.ClientShared.ViewModels.Automation
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Ninject.Extensions.Logging;

    using Tallavel.Access.ClientShared.ComponentModel;
    using Tallavel.Access.ClientShared.Miscellaneous;
    using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
    using Tallavel.Access.DomainLogic.Controller;
    using Tallavel.Access.DomainLogic.Handler;
    using Tallavel.Access.DomainLogic.Handler.AutomationHandler;

    public sealed class AutomationWorkItemPageViewModel : ContextMenuWorkItemPageBaseViewModel<AutomationViewModel>
    {
        private readonly IAutomationHandler automationHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private readonly SharedData sharedData_;

        private AutomationViewModel selectedAutomationViewModel_;
        private bool isFavoriteEnabled_;

        public AutomationWorkItemPageViewModel(
            ILogger logger,
            Dispatcher dispatcher,
            SharedData sharedData,
            ISessionContainer sessionContainer,
            IContextMenuFactory contextMenuFactory) : base(logger, dispatcher)
        {
            sharedData_ = sharedData;
            contextMenuFactory_ = contextMenuFactory;
            automationHandler_ = sessionContainer.GetAutomationHandler();
            FavoriteChangedCommand = new SmartRelayCommand<AutomationViewModel>(
                vm =>
                {
                    Logger.Debug("Changing 'IsFavorite' of '{0}'", vm.Key);

                    // The command runs before the item's flag is changed, so the current value
                    // decides the direction: a favorite is removed, a non-favorite added.
                    if (vm.IsFavorite)
                    {
                        automationHandler_.RemoveFromFavorites(vm);
                    }
                    else
                    {
                        automationHandler_.AddToFavorites(vm);
                    }
                });
            SliderValueChangedCommand = new SmartRelayCommand<AutomationViewModel>(ExecuteAutomationViewModelChange);
            RowDoubleClickCommand = new SmartRelayCommand<AutomationViewModel>(ExecuteAutomationViewModelChange);
            IsFavoriteEnabled = sharedData.ApplicationSettings.EnableFavorites;
            IsContextMenuEnabled = true;

            // Shared by slider and double-click so both act as an on/off toggle; example: Value
            // true sends false to the handler.
            void ExecuteAutomationViewModelChange(AutomationViewModel viewModel)
            {
                if (viewModel.IsTransitioning || viewModel.IsReadOnly)
                {
                    return;
                }

                var switcherValue = !viewModel.Value;
                automationHandler_.SwitchAutomationItem(viewModel, switcherValue);
            }
        }

        public ICommand FavoriteChangedCommand { get; }

        public ICommand SliderValueChangedCommand { get; }

        public override string DisplayName => nameof(AutomationWorkItemPageViewModel);

        /// <summary>
        /// Exposes the handler's collection directly, so handler updates appear in the view without
        /// copying.
        /// </summary>
        public ObservableCollection<AutomationViewModel> AutomationItemList => automationHandler_.AutomationItemList;

        public AutomationViewModel SelectedAutomationViewModel
        {
            get => selectedAutomationViewModel_;
            set
            {
                selectedAutomationViewModel_ = value;
                OnPropertyChanged(nameof(SelectedAutomationViewModel));
            }
        }

        public bool IsFavoriteEnabled
        {
            get => isFavoriteEnabled_;
            set
            {
                isFavoriteEnabled_ = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
            }
        }

        public override void PageOpening()
        {
            // Asks the handler to reload the items each time the page opens, then refreshes the
            // favorites setting.
            automationHandler_.RetrieveAutomationItemList();
            IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;
        }

        protected override void FillContextActions(AutomationViewModel contextItem)
        {
            if (!IsContextMenuEnabled)
            {
                return;
            }

            // Items are appended to ContextActions without clearing it first.
            var contextMenuItems = contextMenuFactory_.CreateContextMenu(contextItem);
            foreach (var contextMenuItem in contextMenuItems)
            {
                ContextActions.Add(contextMenuItem);
            }
        }
    }
}
