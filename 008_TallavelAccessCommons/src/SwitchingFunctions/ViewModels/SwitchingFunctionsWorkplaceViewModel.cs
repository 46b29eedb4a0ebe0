/*
 * Presents the state points as a bindable list and keeps that list in step with the state point
 * handler and the subscription handler. Each opening of the super page, apart from the first,
 * compares the handler's current points with the list, adds or removes items, subscribes or
 * unsubscribes their addresses, hooks the list-updated event and asks the handler to load. Closing
 * the page unhooks the event, clears the list and unsubscribes. Later updates arrive through the
 * event and follow the same add, remove and subscribe path. Double clicks, the slider and context
 * menu entries end in SwitchStatePoint or the favorite toggle, and work on the collection is moved
 * to the dispatcher thread first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Gu.Localization;
using System.Threading.Tasks;

namespace Tallavel.Access.Commons.SwitchingFunctions.ViewModels
{
    public class SwitchingFunctionsWorkplaceViewModel : PageViewModelBase
    {
        private readonly IStatePointHandler statePointHandler;
        private readonly ISettingsHandler settingsHandler;
        private readonly IFavoriteHandler favoriteHandler;
        private readonly ISubscriptionHandler subscriptionHandler;

        /// <summary>
        /// Because it is static, this one lock is shared by every instance of the view model, and
        /// it guards only the event-driven add and remove in
        /// StatePointHandler_StatePointListUpdated.
        /// </summary>
        private static readonly object loadSyncBlock = new object();
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// True while this page holds the event hookup and subscriptions made by
        /// InitStatePointListHandling; SuperPageWillBeClosed releases only when it is set, and
        /// ReleaseStatePointListHandling clears it.
        /// </summary>
        private bool isInitiated;
        /// <summary>
        /// Starts true so that the first SuperPageWillBeOpened call only clears it and loads
        /// nothing; loading begins on the second opening.
        /// </summary>
        private bool isStartUp = true;

        #region Data Bounds

        public ObservableCollection<StatePointViewModel> StatePointList { get; } = new ObservableCollection<StatePointViewModel>();

        public ObservableCollection<TallavelContextMenuItem<StatePointViewModel>> ContextActions { get; } = new ObservableCollection<TallavelContextMenuItem<StatePointViewModel>>();

        private StatePointViewModel selectedStatePoint;

        public StatePointViewModel SelectedStatePoint { get { return (selectedStatePoint); } set { if (Equals(selectedStatePoint, value)) return; selectedStatePoint = value; OnPropertyChanged(nameof(SelectedStatePoint)); } }

        private bool enableFavorites;

        /// <summary>
        /// Copied from the application settings on each InitStatePointListHandling;
        /// OnContextActionsOpening offers favorite entries only while it is true.
        /// </summary>
        public bool EnableFavorites { get { return (enableFavorites); } private set { if (enableFavorites == value) return; enableFavorites = value; OnPropertyChanged(nameof(EnableFavorites)); } }

        /// <summary>
        /// When false, OnContextActionsOpening returns before clearing ContextActions, so the
        /// previous entries stay.
        /// </summary>
        private bool contextMenuEnabled = true;
        public bool ContextMenuEnabled { get { return contextMenuEnabled; } set { if (contextMenuEnabled == value) return; contextMenuEnabled = value; OnPropertyChanged(nameof(ContextMenuEnabled)); } }

        #endregion

        #region Commands

        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand TriggerLightOrOpenerCommand { get; }

        public ICommand FavoriteChangedCommand { get; }

        public ICommand SliderValueChangedCommand { get; }

        #endregion

        /// <summary>
        /// Each handler is created once here and kept for the life of the view model; a null
        /// factory throws before any handler is created.
        /// </summary>
        public SwitchingFunctionsWorkplaceViewModel(IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
                throw new ArgumentNullException(nameof(businessHandlerFactory));

            statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();

            // Whether the command can run is read from the current settings on each CanExecute
            // check, not from EnableFavorites.
            ContextActionsOpeningCommand = new RelayCommand(OnContextActionsOpening, o => settingsHandler.ApplicationSettings.EnableFavorites);
            RowDoubleClickCommand = new RelayCommand<StatePointViewModel>(OnRowDoubleClicked);
            TriggerLightOrOpenerCommand = new RelayCommand<StatePointViewModel>(OnTriggerLightOrOpener);
            FavoriteChangedCommand = new RelayCommand<StatePointViewModel>(OnFavoriteChangedExecute);
            SliderValueChangedCommand = new RelayCommand<StatePointViewModel>(OnSliderValueChangedExecute);
        }

        #region Properties

        public override string DisplayName => nameof(SwitchingFunctionsWorkplaceViewModel);

        #endregion

        #region Command Handlers

        /// <summary>
        /// Flips IsFavorite and then stores the new state: true adds the key as a state point
        /// favorite, and false removes it. Callers that need a fixed result set the opposite value
        /// first.
        /// </summary>
        private void OnFavoriteChangedExecute(StatePointViewModel svm)
        {
            svm.IsFavorite = !svm.IsFavorite;
            logger.Trace("IsFavorite of '{0}' has changed to '{1}'", svm.Key, svm.IsFavorite);
            if (svm.IsFavorite == true)
                favoriteHandler.AddFavorite(svm.Key, FavoriteItemType.StatePoint);
            else
                favoriteHandler.RemoveFavorite(svm.Key);
        }

        /// <summary>
        /// Matches through the collection's own equality (Contains and Remove), whereas
        /// AddStatePointViewModel matches keys ignoring case; an item that is not in the list is
        /// ignored.
        /// </summary>
        private void RemoveStatePointViewModel(StatePointViewModel statePoint)
        {
            if (StatePointList.Contains(statePoint) == false)
                return;
            logger.Debug("Removing StatePoint '{0}' from the internal collection.", statePoint);
            StatePointList.Remove(statePoint);
        }

        /// <summary>
        /// Keeps keys unique ignoring case: adding 'Light1' while 'LIGHT1' is listed does nothing.
        /// </summary>
        private void AddStatePointViewModel(StatePointViewModel statePoint)
        {
            if (StatePointList.Any(st => st.Key.Equals(statePoint.Key, StringComparison.OrdinalIgnoreCase)))
                return;
            StatePointList.Add(statePoint);
            logger.Debug("Adding StatePoint '{0}' to the internal collection.", statePoint);
        }

        #endregion

        #region Page Handling

        /// <summary>
        /// Skips the very first opening (see isStartUp); every later opening marks the page
        /// initiated and rebuilds the list.
        /// </summary>
        public override void SuperPageWillBeOpened()
        {
            base.SuperPageWillBeOpened();

            if (isStartUp == true)
            {
                isStartUp = false;
                return;
            }

            isInitiated = true;
            InitStatePointListHandling();
        }

        public override void SuperPageWillBeClosed()
        {
            if (isInitiated == true)
                ReleaseStatePointListHandling();

            base.SuperPageWillBeClosed();
        }

        /// <summary>
        /// Unlike SuperPageWillBeClosed, this releases without checking isInitiated.
        /// </summary>
        public override void PageWillBeClosed()
        {
            ReleaseStatePointListHandling();
            base.PageWillBeClosed();
        }

        public override bool IsValid() => true;

        #endregion

        #region Dispose

        /// <summary>
        /// Only the event handler is detached here; subscriptions are released by the page-closing
        /// methods.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                statePointHandler.StatePointListUpdated -= StatePointHandler_StatePointListUpdated;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Does its work only on the dispatcher thread; called from another thread, it reposts
        /// itself with BeginInvoke and returns at once, so the release happens later.
        /// </summary>
        private void ReleaseStatePointListHandling()
        {
            if (Dispatcher.CheckAccess() == true)
            {
                isInitiated = false;
                logger.Debug("Releasing StatePoint handling.");
                statePointHandler.StatePointListUpdated -= StatePointHandler_StatePointListUpdated;

                // The snapshot is taken before Clear so that addresses can still be collected
                // afterwards.
                var statePoints = StatePointList.ToArray();
                StatePointList.Clear();
                var addresses = new List<string>();
                // Door opener addresses are left out: three points, one of which is a DoorOpener,
                // yield two addresses to unsubscribe.
                addresses.AddRange(statePoints.Where(sp => sp.StatePointType != StatePointType.DoorOpener).Select(sp => sp.Address));
                if (addresses.Any() == true)
                {
                    logger.Trace("Unsubscribing from '{0}' statepoint addresses", addresses.Count);
                    subscriptionHandler.Unsubscribe(addresses);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ReleaseStatePointListHandling));
            }
        }

        /// <summary>
        /// Compares the handler's current points with the visible list by key, ignoring case, and
        /// applies the adds, removes and updates. It then hooks the event, adjusts subscriptions
        /// and requests a load. Like the release, it reposts itself when called off the dispatcher
        /// thread.
        /// </summary>
        private void InitStatePointListHandling()
        {
            if (Dispatcher.CheckAccess() == true)
            {
                EnableFavorites = settingsHandler.ApplicationSettings.EnableFavorites;

                // Unhooked first so that a repeated call cannot leave the handler attached twice.
                statePointHandler.StatePointListUpdated -= StatePointHandler_StatePointListUpdated;

                // Example: if the handler has A and B and the list has B and C, then A lands here
                // and C lands in the removal set below.
                var addSpvm = statePointHandler.CurrentStatePoints.Where(c => !StatePointList.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
                var delSpvm = StatePointList.Where(c => !statePointHandler.CurrentStatePoints.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
                // Picks listed items whose key matches a current point while Value, DisplayName
                // (ignoring case) or IsReadOnly differs; the items chosen come from StatePointList
                // itself.
                var updSpvm = StatePointList.Where(c => statePointHandler.CurrentStatePoints.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && (!c.Value.Equals(d.Value) || !c.DisplayName.Equals(d.DisplayName, StringComparison.OrdinalIgnoreCase) || !c.IsReadOnly.Equals(d.IsReadOnly)))).ToArray();
                logger.Debug("Adding '{0}' StatePoints to the visible collection", addSpvm.Length);
                var addAddresses = new List<string>();
                foreach (var statePoint in addSpvm)
                {
                    addAddresses.Add(statePoint.Address);
                    AddStatePointViewModel(statePoint);
                }

                logger.Debug("Removing '{0}' StatePoints from the visible collection", delSpvm.Length);
                var delAddresses = new List<string>();
                foreach (var statePoint in delSpvm)
                {
                    delAddresses.Add(statePoint.Address);
                    RemoveStatePointViewModel(statePoint);
                }

                logger.Debug("Updating '{0}' StatePoints in the visible collection", updSpvm.Length);
                foreach (var statePoint in updSpvm)
                {
                    // Items that are no longer in the list are skipped.
                    var idx = StatePointList.IndexOf(statePoint);
                    if (idx >= 0)
                    {
                        logger.Trace("Updating '{0}'", statePoint);
                        var existingStatePoint = StatePointList[idx];
                        existingStatePoint.IsReadOnly = statePoint.IsReadOnly;
                        existingStatePoint.DisplayName = statePoint.DisplayName;
                        existingStatePoint.Value = statePoint.Value;
                    }
                }

                // Hooked only after the list matches the handler's current points, so events are
                // applied to a list that is already in step.
                statePointHandler.StatePointListUpdated += StatePointHandler_StatePointListUpdated;

                if (addAddresses.Any() == true)
                {
                    logger.Trace("Subscribing to '{0}' statepoint addresses", addAddresses.Count);
                    subscriptionHandler.Subscribe(addAddresses);
                }
                if (delAddresses.Any() == true)
                {
                    logger.Trace("Unsubscribing from '{0}' statepoint addresses", delAddresses.Count);
                    subscriptionHandler.Unsubscribe(delAddresses);
                }

                // Requested last, after the hookup, so any StatePointListUpdated the load raises
                // reaches this page.
                statePointHandler.LoadStatePoints();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InitStatePointListHandling));
            }
        }

        /// <summary>
        /// A read-only point is ignored, including one that is already switching. The request sends
        /// the inverse of the current Value. Because of ConfigureAwait(false), the code after the
        /// first await can run off the dispatcher thread. On failure the flags are cleared only
        /// while IsTransitioning is still set; on success this method leaves them set.
        /// </summary>
        private async void OnSliderValueChangedExecute(StatePointViewModel viewModel)
        {
            if (viewModel.IsReadOnly == true)
                return;

            // Set before the request so that a second request for the same point returns at the
            // check above.
            viewModel.IsReadOnly = true;
            viewModel.IsTransitioning = true;
            // Waits 50 ms before sending the switch request.
            await Task.Delay(50).ConfigureAwait(false);
            
            var success = await statePointHandler.SwitchStatePoint(viewModel.SystemId, viewModel.Address, !viewModel.Value, 500).ConfigureAwait(false);
            if (success == false)
            {
                logger.Debug("Unable to change value of StatePoint '{0}'", viewModel.Key);

                if (viewModel.IsTransitioning == true)
                {
                    viewModel.IsReadOnly = false;
                    viewModel.IsTransitioning = false;
                }

                OnPropertyChanged(nameof(viewModel.Value));
            }
        }

        /// <summary>
        /// Applies the event's added and deleted items to the list and adjusts subscriptions to
        /// match. Called off the dispatcher thread, it reposts itself with the same sender and
        /// arguments.
        /// </summary>
        private void StatePointHandler_StatePointListUpdated(object sender, ListUpdatedEventArgs<StatePointViewModel> e)
        {
            if (Dispatcher.CheckAccess() == true)
            {
                lock (loadSyncBlock)
                {
                    logger.Debug("StatePointList update received.");

                    logger.Trace("Adding '{0}' StatePoints", e.AddedItems.Count);
                    var addAddresses = new List<string>();
                    foreach (var statePoint in e.AddedItems)
                    {
                        addAddresses.Add(statePoint.Address);
                        AddStatePointViewModel(statePoint);
                    }

                    logger.Trace("Removing '{0}' StatePoints", e.DeletedItems.Count);
                    var delAddresses = new List<string>();
                    foreach (var statePoint in e.DeletedItems)
                    {
                        delAddresses.Add(statePoint.Address);
                        RemoveStatePointViewModel(statePoint);
                    }

                    // Subscribing and unsubscribing follow the collection changes, and each runs
                    // only when its list is non-empty.
                    if (addAddresses.Any() == true)
                    {
                        logger.Trace("Subscribing to '{0}' statepoint addresses", addAddresses.Count);
                        subscriptionHandler.Subscribe(addAddresses);
                    }
                    if (delAddresses.Any() == true)
                    {
                        logger.Trace("Unsubscribing from '{0}' statepoint addresses", delAddresses.Count);
                        subscriptionHandler.Unsubscribe(delAddresses);
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<StatePointViewModel>>(StatePointHandler_StatePointListUpdated), sender, e);
            }
        }

        #endregion

        #region Interaction with UI

        /// <summary>
        /// Ignores null and read-only rows; door openers and door lights go through
        /// OnTriggerLightOrOpener, and every other type is toggled as the slider does.
        /// </summary>
        private void OnRowDoubleClicked(StatePointViewModel statePoint)
        {
            if (statePoint == null || statePoint.IsReadOnly)
            {
                return;
            }

            logger.Debug("Row double clicked, using '{0}'", statePoint);
            if (statePoint.StatePointType.Equals(StatePointType.DoorOpener)
                || statePoint.StatePointType.Equals(StatePointType.DoorLight))
            {
                this.OnTriggerLightOrOpener(statePoint);
            }
            else
            {
                this.OnSliderValueChangedExecute(statePoint);
            }
        }

        /// <summary>
        /// Rereads the point from the handler instead of relying on the row. It switches to the
        /// inverse of that fresh Value only when the point exists and is writable; otherwise it
        /// only logs a permission message. The switch result is not checked.
        /// </summary>
        private async void OnTriggerLightOrOpener(StatePointViewModel statePoint)
        {
            var currentStatePoint = await statePointHandler.GetStatepointViewModel(statePoint.SystemId, statePoint.Address).ConfigureAwait(false);
            if (currentStatePoint != null && !currentStatePoint.IsReadOnly)
            {
                await statePointHandler.SwitchStatePoint(statePoint.SystemId, statePoint.Address, !currentStatePoint.Value, 500).ConfigureAwait(false);
            }
            else
            {
                logger.Debug(statePoint.StatePointType.Equals(StatePointType.DoorOpener) ? "DoorOpener '{0}', permission denied." : "DoorLight '{0}', permission denied.", statePoint);
            }
        }

        /// <summary>
        /// Rebuilds ContextActions for the row: at most one switching entry, then one add or remove
        /// favorite entry while favorites are enabled. Door types reread the point and need it
        /// writable, while other types use the row's own IsReadOnly. ConfigureAwait(true) keeps the
        /// continuation on the calling context for the collection changes.
        /// </summary>
        private async void OnContextActionsOpening(object parameter)
        {
            if (ContextMenuEnabled == false)
                return;

            // Cleared before the type check, so a parameter that is not a state point leaves an
            // empty menu.
            ContextActions.Clear();

            var statePoint = parameter as StatePointViewModel;
            if (statePoint == null)
                return;

            // All entries share this one command; the clicked menu item arrives as the parameter
            // and is dispatched by its action.
            var executor = new RelayCommand(ContextMenuExecuteCommandHandler);
            string caption;

            if (statePoint.StatePointType == StatePointType.DoorLight)
            {
                var currentStatePoint = await statePointHandler.GetStatepointViewModel(statePoint.SystemId, statePoint.Address).ConfigureAwait(true);
                if (currentStatePoint != null && !currentStatePoint.IsReadOnly)
                {
                    caption = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<StatePointViewModel>(ContextAction.OpenDoor, caption, executor, statePoint));
                }
            }
            else if (statePoint.StatePointType == StatePointType.DoorOpener)
            {
                var currentStatePoint = await statePointHandler.GetStatepointViewModel(statePoint.SystemId, statePoint.Address).ConfigureAwait(true);
                if (currentStatePoint != null && !currentStatePoint.IsReadOnly)
                {
                    caption = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<StatePointViewModel>(ContextAction.SwitchDoorLight, caption, executor, statePoint));
                }
            }
            else
            {
                if (statePoint.IsReadOnly == false)
                {
                    caption = Translator<UIStrings>.Translate("ToggleValue", Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<StatePointViewModel>(ContextAction.ToggleValue, caption, executor, statePoint));
                }
            }

            if (EnableFavorites == false)
                return;

            // The action name also serves as the translation key: a favorite row gets
            // RemoveFromFavorites, and any other row gets AddToFavorites.
            var contextAction = ContextAction.AddToFavorites;
            if (statePoint.IsFavorite == true)
                contextAction = ContextAction.RemoveFromFavorites;
            caption = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
            ContextActions.Add(new TallavelContextMenuItem<StatePointViewModel>(contextAction, caption, executor, statePoint));
        }

        /// <summary>
        /// Dispatches on the item's action key; both door actions go to the same trigger method.
        /// </summary>
        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            var contextItem = parameter as TallavelContextMenuItem<StatePointViewModel>;
            if (contextItem == null)
                return;

            switch (contextItem.ContextItems.Key)
            {
                case ContextAction.OpenDoor:
                case ContextAction.SwitchDoorLight:
                    OnTriggerLightOrOpener(contextItem.Item);
                    break;
                case ContextAction.ToggleValue:
                    OnSliderValueChangedExecute(contextItem.Item);
                    break;
                // Forced to false first because OnFavoriteChangedExecute flips the flag, so it
                // ends as true and the key is added.
                case ContextAction.AddToFavorites:
                    contextItem.Item.IsFavorite = false;
                    OnFavoriteChangedExecute(contextItem.Item);
                    break;
                // Forced to true first, so the flip ends at false and the key is removed.
                case ContextAction.RemoveFromFavorites:
                    contextItem.Item.IsFavorite = true;
                    OnFavoriteChangedExecute(contextItem.Item);
                    break;
            }
        }

        #endregion
    }
}
