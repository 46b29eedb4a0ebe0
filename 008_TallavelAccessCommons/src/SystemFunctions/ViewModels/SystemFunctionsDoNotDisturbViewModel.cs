/*
 * Presents the do-not-disturb statepoints from the do-not-disturb handler as a bindable list, and
 * lets the user switch them by toggle, double click or context menu. Opening the page attaches to
 * the handler's update event, fills the list from the handler's current items and subscribes their
 * addresses for state updates. Closing the page detaches, unsubscribes and empties the list. List
 * changes from the handler are replayed on the UI dispatcher, additions first and removals second.
 * Switching marks the row read-only and transitioning while the handler's asynchronous call runs,
 * and the context menu is rebuilt on each opening from whether the point can be switched at that
 * moment.
 */
namespace Tallavel.Access.Commons.SystemFunctions.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
    using Tallavel.Access.BusinessLogic.FavoriteHandling;
    using Tallavel.Access.BusinessLogic.SubscriptionHandling;
    using Tallavel.Access.Commons.Other;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;
    using Tallavel.Access.ControlLibrary.Commands;
    using Tallavel.Access.Localization.SupportedLanguages;
    using Tallavel.Access.Logging;
    using Tallavel.Access.Utilities;

    using Gu.Localization;

    public class SystemFunctionsDoNotDisturbViewModel : PageViewModelBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IDoNotDisturbHandler doNotDisturbHandler;

        private readonly ISubscriptionHandler subscriptionHandler;

        private readonly IFavoriteHandler favoriteHandler;

        /// <summary>
        /// Rows shown on the page. They are changed only on the dispatcher thread, by the init,
        /// release and update paths below, and the addresses of these rows are what gets subscribed
        /// and unsubscribed.
        /// </summary>
        public ObservableCollection<DoNotDisturbViewModel> DndStatepoints { get; } = new ObservableCollection<DoNotDisturbViewModel>();

        /// <summary>
        /// Rebuilt on every context menu opening. It holds at most one switch item and, when
        /// favorites are enabled, one favorite item.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<DoNotDisturbViewModel>> ContextActions { get; } = new ObservableCollection<TallavelContextMenuItem<DoNotDisturbViewModel>>();

        private DoNotDisturbViewModel selectedStatepoint;

        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        private bool contextMenuEnabled = true;

        private bool enableFavorites;

        public SystemFunctionsDoNotDisturbViewModel(AppCommons appCommons, IBusinessHandlerFactory businessHandlerFactory)
        {
            if (appCommons == null)
            {
                throw new ArgumentNullException(nameof(appCommons));
            }

            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            // Each handler is created once here and kept for the lifetime of this view model.
            this.doNotDisturbHandler = businessHandlerFactory.CreateDoNotDisturbHandler();
            this.subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();

            // Each command receives the row it acts on. The toggle and the double click both end
            // in the same switch routine.
            this.ToggleSwitchValueSlider = new RelayCommand<DoNotDisturbViewModel>(this.OnToggleDoNotDisturb);
            this.FavoriteChangedCommand = new RelayCommand<DoNotDisturbViewModel>(this.OnFavoriteChangedExecute);
            this.RowDoubleClickCommand = new RelayCommand<DoNotDisturbViewModel>(this.OnRowDoubleClick);
            this.ContextActionsOpeningCommand = new RelayCommand<DoNotDisturbViewModel>(this.OnContextActionsOpening);

            this.EnableFavorites = appCommons.EnableFavorites;

            // Until the device allows us to get the localized information of how
            // to display the states we'll disable the favorites configuration here.
            this.EnableFavorites = false;
        }

        public override string DisplayName => "SystemFunctionsDoNotDisturbViewModel";

        public DoNotDisturbViewModel SelectedStatepoint
        {
            get => this.selectedStatepoint;

            set
            {
                // Selecting the row that is already selected does nothing, so it starts no new
                // query about whether the row can be switched.
                if (Equals(this.selectedStatepoint, value))
                {
                    return;
                }

                this.selectedStatepoint = value;

                // Starts the read-only refresh before the change notification. The query itself
                // completes asynchronously, after the setter has returned.
                this.OnSelectedStatepointChanged();

                this.OnPropertyChanged(nameof(this.SelectedStatepoint));
            }
        }

        public bool ContextMenuEnabled
        {
            get => this.contextMenuEnabled;

            set
            {
                if (this.contextMenuEnabled == value)
                {
                    return;
                }

                this.contextMenuEnabled = value;

                this.OnPropertyChanged(nameof(this.ContextMenuEnabled));
            }
        }

        public bool EnableFavorites
        {
            get => this.enableFavorites;
            set
            {
                if (this.enableFavorites == value)
                {
                    return;
                }

                this.enableFavorites = value;

                this.OnPropertyChanged(nameof(this.EnableFavorites));
            }
        }

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand RowDoubleClickCommand { get; }

        public ICommand FavoriteChangedCommand { get; }

        public ICommand ToggleSwitchValueSlider { get; }

        public override bool IsValid()
        {
            return true;
        }

        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();
            this.InitDoNotDisturbHandling();
        }

        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();
            this.ReleaseDoNotDisturbHandling();
        }

        private void InitDoNotDisturbHandling()
        {
            // When called off the UI thread, the method queues itself on the dispatcher with
            // BeginInvoke and returns at once, so the work happens later and the caller does not
            // wait for it.
            if (this.Dispatcher.CheckAccess())
            {
                this.EnableFavorites = false;

                this.DndStatepoints.Clear();
                // Removing the handler before adding it keeps exactly one subscription, even if
                // the page is opened again without being closed.
                this.doNotDisturbHandler.CurrentViewModelsUpdated -= this.DoNotDisturbHandler_CurrentViewModelsUpdated;
                this.doNotDisturbHandler.CurrentViewModelsUpdated += this.DoNotDisturbHandler_CurrentViewModelsUpdated;
                // The current items are shown and subscribed before loading is requested. The
                // event handler is already attached at that point, so items that arrive from
                // loading come in through the update event.
                this.AddDoNotDisturbViewModels(this.doNotDisturbHandler.CurrentViewModels);

                this.doNotDisturbHandler.LoadDoNotDisturbStatePoints();
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(this.InitDoNotDisturbHandling));
        }

        private void ReleaseDoNotDisturbHandling()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.doNotDisturbHandler.CurrentViewModelsUpdated -= this.DoNotDisturbHandler_CurrentViewModelsUpdated;
                // The addresses are read from the list before it is cleared on the next line.
                this.subscriptionHandler.Unsubscribe(this.DndStatepoints.Select(x => x.Address));
                this.DndStatepoints.Clear();
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(this.ReleaseDoNotDisturbHandling));
        }

        private void AddDoNotDisturbViewModels(IReadOnlyCollection<DoNotDisturbViewModel> currentViewModels)
        {
            foreach (var addedViewModel in currentViewModels)
            {
                this.DndStatepoints.Add(addedViewModel);
            }

            // After the rows are added, all their addresses are subscribed in one call. An empty
            // batch still reaches Subscribe, with an empty array.
            logger.Debug(
                "Adding '{0}' DND statepoint subscriptions and the corresponding statepoints to the list.",
                currentViewModels.Count);

            // subscribe to update of the states
            this.subscriptionHandler.Subscribe(currentViewModels.Select(x => x.Address).ToArray());
        }

        private void RemoveDoNotDisturbViewModels(IReadOnlyCollection<DoNotDisturbViewModel> currentViewModels)
        {
            foreach (var removedViewModel in currentViewModels)
            {
                // Remove drops the first equal row and ignores items that are not in the list.
                this.DndStatepoints.Remove(removedViewModel);
            }

            logger.Debug(
                "Removing '{0}' DND statepoint subscriptions and the corresponding statepoints from the list.",
                currentViewModels.Count);

            this.subscriptionHandler.Unsubscribe(currentViewModels.Select(x => x.Address).ToArray());
        }

        private void DoNotDisturbHandler_CurrentViewModelsUpdated(
            object sender,
            ListUpdatedEventArgs<DoNotDisturbViewModel> e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                logger.Info("Update to list received.");

                // Additions are applied before deletions. An item that appears in both lists is
                // added and subscribed, then removed and unsubscribed, so it ends up absent.
                this.AddDoNotDisturbViewModels(e.AddedItems.ToArray());
                this.RemoveDoNotDisturbViewModels(e.DeletedItems.ToArray());

                return;
            }

            // Re-queues the same handler with the original sender and arguments so it runs on the
            // UI thread.
            this.Dispatcher.BeginInvoke((Action<object, ListUpdatedEventArgs<DoNotDisturbViewModel>>)this.DoNotDisturbHandler_CurrentViewModelsUpdated, sender, e);
        }

        private void OnToggleDoNotDisturb(DoNotDisturbViewModel parameter)
        {
            if (parameter == null)
            {
                return;
            }

            this.SwitchDoNotDisturbViewModelValue(parameter);
        }

        private void OnRowDoubleClick(DoNotDisturbViewModel statePoint)
        {
            if (statePoint == null)
            {
                return;
            }

            this.SwitchDoNotDisturbViewModelValue(statePoint);
        }

        private async void SwitchDoNotDisturbViewModelValue(DoNotDisturbViewModel viewModel)
        {
            // If we have already toggled ignore the double click
            if (viewModel.IsReadOnly)
            {
                // A row that is already read-only is left untouched. That includes a row in the
                // middle of its own switch.
                return;
            }

            // Both flags are set before the await, so a second toggle, double click or menu action
            // that arrives during the call stops at the read-only check. On success this method
            // leaves both flags set.
            viewModel.IsReadOnly = true;
            viewModel.IsTransitioning = true;

            // Requests the negation of the current value. For example, a Value of true asks for
            // false.
            if (!await this.doNotDisturbHandler.SwitchDoNotDisturb(
                    viewModel.SystemId,
                    viewModel.Address,
                    !viewModel.Value))
            {
                logger.Warn(
                    "Unable to change the value of DND statepoint '{0}'.",
                    viewModel.Key);

                // The flags are reset only if IsTransitioning is still set when the call returns.
                // If it was cleared in the meantime, the flags are left as they are.
                if (viewModel.IsTransitioning)
                {
                    viewModel.IsReadOnly = false;
                    viewModel.IsTransitioning = false;
                }

                this.OnPropertyChanged(nameof(viewModel.Value));
            }
        }

        private async void OnSelectedStatepointChanged()
        {
            if (this.SelectedStatepoint == null)
            {
                return;
            }

            // The row becomes read-only exactly when the handler reports that it cannot be
            // switched. The row that receives the result is the one that was selected when the
            // query started, even if the selection changes before the query completes.
            this.SelectedStatepoint.IsReadOnly = !await this.doNotDisturbHandler.CanSwitchDoNotDisturb(
                                                     this.SelectedStatepoint.SystemId,
                                                     this.SelectedStatepoint.Address);
        }

        private void OnFavoriteChangedExecute(DoNotDisturbViewModel viewModel)
        {
            // Toggles the flag first and then persists it. True calls AddFavorite with the row's
            // key as a do-not-disturb item, and false calls RemoveFavorite by key.
            viewModel.IsFavorite = !viewModel.IsFavorite;

            logger.Trace("IsFavorite of '{0}' has changed to '{1}'", viewModel.Key, viewModel.IsFavorite);

            if (viewModel.IsFavorite)
            {
                this.favoriteHandler.AddFavorite(viewModel.Key, FavoriteItemType.DoNotDisturbStateViewModel);
                return;
            }

            this.favoriteHandler.RemoveFavorite(viewModel.Key);
        }

        private async void OnContextActionsOpening(DoNotDisturbViewModel viewModel)
        {
            // The menu is cleared before any await or early return. A row that may not be switched
            // therefore shows an empty menu instead of the previous row's items.
            this.ContextActions.Clear();

            // One command is shared by every item. Its handler expects the menu item itself as its
            // parameter.
            var executor = new RelayCommand(this.ContextMenuExecuteCommandHandler);

            // A read-only row skips the handler query entirely and gets no items.
            if (viewModel.IsReadOnly || !await this.doNotDisturbHandler.CanSwitchDoNotDisturb(viewModel.SystemId, viewModel.Address))
            {
                return;
            }

            // The item offers the opposite of the current state. Value true gives
            // DisableDoNotDisturb, and false gives EnableDoNotDisturb.
            var statePointAction = ContextAction.EnableDoNotDisturb;

            if (viewModel.Value)
            {
                statePointAction = ContextAction.DisableDoNotDisturb;
            }

            // The label is looked up in UIStrings under the enum member's name, in the current
            // culture.
            var stateActionText = Translator<UIStrings>.Translate(statePointAction.ToString(), Translator.CurrentCulture);

            this.ContextActions.Add(new TallavelContextMenuItem<DoNotDisturbViewModel>(statePointAction, stateActionText, executor, viewModel));

            // The favorite item is added only when favorites are enabled. The constructor and
            // every page opening set that flag to false.
            if (!this.EnableFavorites)
            {
                return;
            }

            var favoriteAction = ContextAction.AddToFavorites;

            if (viewModel.IsFavorite)
            {
                favoriteAction = ContextAction.RemoveFromFavorites;
            }

            var favoriteText = Translator<UIStrings>.Translate(favoriteAction.ToString(), Translator.CurrentCulture);

            this.ContextActions.Add(new TallavelContextMenuItem<DoNotDisturbViewModel>(favoriteAction, favoriteText, executor, viewModel));
        }

        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            var doNotDisturbCmd = parameter as TallavelContextMenuItem<DoNotDisturbViewModel>;

            if (doNotDisturbCmd == null)
            {
                return;
            }

            // Dispatches on the action key stored in the chosen menu item.
            switch (doNotDisturbCmd.ContextItems.Key)
            {
                case ContextAction.AddToFavorites:
                    // The flag is forced to the opposite of the target so the toggle lands on the
                    // wanted state. AddToFavorites sets false, the toggle turns it true and
                    // AddFavorite is called, whatever the prior state was.
                    doNotDisturbCmd.Item.IsFavorite = false;
                    this.OnFavoriteChangedExecute(doNotDisturbCmd.Item);
                    break;

                case ContextAction.RemoveFromFavorites:
                    doNotDisturbCmd.Item.IsFavorite = true;
                    this.OnFavoriteChangedExecute(doNotDisturbCmd.Item);
                    break;

                // Both switch actions go through the same routine. It inverts the row's current
                // Value rather than applying the named action.
                case ContextAction.EnableDoNotDisturb:
                case ContextAction.DisableDoNotDisturb:
                    this.SwitchDoNotDisturbViewModelValue(doNotDisturbCmd.Item);
                    break;
            }
        }
    }
}
