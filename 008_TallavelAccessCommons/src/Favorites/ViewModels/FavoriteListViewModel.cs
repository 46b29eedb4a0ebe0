/*
 * Keeps one observable list of favourite contacts, doormatics, state points and do-not-disturb
 * entries, and keeps the subscription handler subscribed to the addresses of the items it shows.
 * Opening the page fills the list from each business handler's current items, hooks their
 * list-update events and starts their loads. Closing the page unhooks the events and empties the
 * list, unsubscribing what it removed. The Add and Remove helpers are the only code that changes
 * the list; they collect addresses so that each caller makes one Subscribe or Unsubscribe call at
 * the end. User commands dial contacts, toggle switchable items, build and run a context menu, and
 * deflect an incoming call dropped onto a contact. Every method that changes the list first moves
 * itself onto the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Gu.Localization;

using Microsoft.Expression.Interactivity.Core;

using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;

namespace Tallavel.Access.Commons.Favorites.ViewModels
{
#pragma warning disable VSTHRD100 // Avoid async void methods
    /// <summary>
    /// FavoriteList holds items typed as object, so every method picks its behaviour by testing the
    /// runtime type of an entry: ContactViewModel, DoormaticViewModel, StatePointViewModel or
    /// DoNotDisturbViewModel.
    /// </summary>
    public class FavoriteListViewModel : PageViewModelBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// All business handlers are created once from the factory in the constructor and kept for
        /// the lifetime of the view model; open and close only attach and detach their events.
        /// </summary>
        private readonly IContactHandler contactHandler;
        private readonly IFavoriteHandler favoriteHandler;
        private readonly ICallHandler callHandler;
        private readonly IDoormaticHandler doormaticHandler;
        private readonly IStatePointHandler statePointHandler;

        private readonly ISubscriptionHandler subscriptionHandler;
        private readonly IDoNotDisturbHandler doNotDisturbHandler;
        private readonly AppCommons appCommons;
        /// <summary>
        /// Backing field for SelectedFavorite; its setter also feeds the call handler and the drag
        /// state.
        /// </summary>
        private object selectedFavorite;
        private bool displayDoormaticFavorites;
        /// <summary>
        /// Drag starts disabled and is recalculated only when the selection changes.
        /// </summary>
        private bool dragIsPossible;
        /// <summary>
        /// Drop starts enabled; this file never sets it to false.
        /// </summary>
        private bool dropIsPossible = true;

        public FavoriteListViewModel(
            IBusinessHandlerFactory businessHandlerFactory,
            AppCommons appCommons)
        {
            // The factory is checked before any handler is created. appCommons is checked only
            // after all handlers are created, so a null appCommons throws after the factory calls
            // have already run.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }

            contactHandler = businessHandlerFactory.CreateContactHandler();
            favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            callHandler = businessHandlerFactory.CreateCallHandler();
            doormaticHandler = businessHandlerFactory.CreateDoormaticHandler();
            statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            doNotDisturbHandler = businessHandlerFactory.CreateDoNotDisturbHandler();
            this.appCommons = appCommons ?? throw new ArgumentNullException("appCommons");

            // Each RelayCommand passes its command parameter to the handler method; which view
            // model arrives depends on what the view binds as the parameter.
            RowDoubleClickCommand = new RelayCommand(OnRowDoubleClicked);
            ContextActionsOpeningCommand = new RelayCommand(OnContextActionsOpeningCommand);
            TriggerLightOrOpenerCommand = new RelayCommand(OnTriggerLightOrOpenerCommand);
            // Doormatic favourites are shown only in the OfflineTallavelApp type; the same test
            // gates their loading in InitFavoriteListHandling and the context menu in
            // ContextMenuEnabled.
            DisplayDoormaticFavorites = appCommons.ApplicationType.Equals(AppType.OfflineTallavelApp);
            // The slider command receives the item view model itself as its parameter and flips
            // its value through OnSliderValueChangeExecute.
            SliderValueChangedCommand = new ActionCommand(OnSliderValueChangeExecute);
            DroppedCommand = new RelayCommand(OnDroppedCommandExecute);
        }

        /// <summary>
        /// Adding checks for an existing Key without regard to case. Removing relies on the
        /// collection's Contains and Remove, which use the items' Equals.
        /// </summary>
        public ObservableCollection<object> FavoriteList { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Filled fresh each time the context menu opens; bound menu entries carry the action, its
        /// translated text, the shared executor command and the target view model.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<object>> ContextActions { get; } = new ObservableCollection<TallavelContextMenuItem<object>>();

        public override string DisplayName => "FavoriteListViewModel";

        public object SelectedFavorite
        {
            get => selectedFavorite;
            set
            {
                // object.Equals also covers null on either side, so setting null twice or
                // reselecting the same item raises nothing.
                if (Equals(selectedFavorite, value))
                {
                    return;
                }

                selectedFavorite = value;
                // ContextMenuEnabled depends on SelectedFavorite being non-null, so it is
                // re-announced before the selection handler runs and before SelectedFavorite
                // itself is announced.
                OnPropertyChanged(nameof(ContextMenuEnabled));
                OnSelectedFavoriteChanged();
                OnPropertyChanged("SelectedFavorite");
            }
        }

        public bool DisplayDoormaticFavorites
        {
            get => displayDoormaticFavorites;
            set
            {
                if (displayDoormaticFavorites == value)
                {
                    return;
                }

                displayDoormaticFavorites = value;
                OnPropertyChanged("DisplayDoormaticFavorites");
            }
        }

        /// <summary>
        /// The context menu exists only in OfflineTallavelApp and only with a selection.
        /// </summary>
        public virtual bool ContextMenuEnabled => appCommons.ApplicationType.Equals(AppType.OfflineTallavelApp) && SelectedFavorite != null;

        public bool DragIsPossible
        {
            get => dragIsPossible;
            set
            {
                if (dragIsPossible == value)
                {
                    return;
                }

                dragIsPossible = value;
                OnPropertyChanged("DragIsPossible");
            }
        }

        /// <summary>
        /// No code in this class sets DropIsPossible, so it stays at its initial true unless the
        /// view or a derived class changes it.
        /// </summary>
        public bool DropIsPossible
        {
            get => dropIsPossible;
            set
            {
                if (dropIsPossible == value)
                {
                    return;
                }

                dropIsPossible = value;
                OnPropertyChanged("DropIsPossible");
            }
        }

        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand TriggerLightOrOpenerCommand { get; }

        public ICommand SliderValueChangedCommand { get; }

        public ICommand DroppedCommand { get; }

        /// <summary>
        /// The page never blocks navigation, whatever the list contents.
        /// </summary>
        public override bool IsValid() => true;

        /// <summary>
        /// The base class runs first; the list is then filled, possibly later on the dispatcher
        /// thread if the call comes from another thread.
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();
            InitFavoriteListHandling();
        }

        /// <summary>
        /// Detaching events and emptying the list after the base close means later handler updates
        /// no longer touch this list.
        /// </summary>
        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();
            ReleaseFavoriteListHandling();
        }

        /// <summary>
        /// Re-syncs only contact favourites with the contact handler's current IsFavorite flags,
        /// comparing by Key without regard to case. For example, if the list shows contacts A and B
        /// and the handler's favourites are B and C, C is added and its presence address
        /// subscribed, while A is removed and its address unsubscribed.
        /// </summary>
        public void UpdateContactFavorites()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateContactFavorites));
                return;
            }

            // This is a lazy query over FavoriteList. Both ToArray calls below evaluate it before
            // any item is added or removed, so the two diffs are based on the same snapshot.
            var oldContactFavorites = FavoriteList.OfType<ContactViewModel>();
            var currentContactFavorites =
                contactHandler.CurrentContacts.Where(cvm => cvm.IsFavorite).ToArray();
            var newContactFavorites = currentContactFavorites.Where(c => !oldContactFavorites.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
            var removedContactFavorites = oldContactFavorites.Where(c => !currentContactFavorites.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();

            var addressesToSubscribe = new List<string>();
            var addressesToUnsubscribe = new List<string>();

            // Additions skip Room contacts when collecting addresses, so a new Room favourite is
            // shown but not subscribed.
            foreach (var cvm in newContactFavorites)
            {
                AddContactViewModel(cvm, addressesToSubscribe);
            }

            foreach (var cvm in removedContactFavorites)
            {
                RemoveContactViewModel(cvm, addressesToUnsubscribe);
            }

            // The lists may be empty; they are passed to the subscription handler regardless.
            subscriptionHandler.Subscribe(addressesToSubscribe);
            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Detaches every update event before clearing, so an update raised during teardown cannot
        /// add items back to the list.
        /// </summary>
        private void ReleaseFavoriteListHandling()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ReleaseFavoriteListHandling));
                return;
            }

            logger.Debug("Releasing favorite list.");
            contactHandler.ContactListUpdated -= ContactHandler_ContactListUpdated;
            // Detached here for every application type, although it is attached only for
            // OfflineTallavelApp.
            doormaticHandler.DoormaticListUpdated -= DoormaticHandler_DoormaticListUpdated;
            statePointHandler.StatePointListUpdated -= StatePointHandler_StatePointListUpdated;
            doNotDisturbHandler.CurrentViewModelsUpdated -= DoNotDisturbHandler_CurrentViewModelsUpdated;
            // Every removal helper below adds its address here, so one Unsubscribe call covers the
            // whole list.
            var addressesToUnsubscribe = new List<string>();

            // ToArray must be used otherwise we get the Exception
            // "InvalidOperationException: Collection was modified; enumeration operation may not execute" in UI
            var favoriteItems = FavoriteList.ToArray();

            // Each entry is matched against the four favourite types; an entry of any other type
            // is left in the list.
            foreach (var favoriteItem in favoriteItems)
            {
                if (favoriteItem is ContactViewModel cvm)
                {
                    RemoveContactViewModel(cvm, addressesToUnsubscribe);
                    continue;
                }

                if (favoriteItem is DoormaticViewModel dvm)
                {
                    RemoveDoormaticViewModel(dvm, addressesToUnsubscribe);
                    continue;
                }

                if (favoriteItem is StatePointViewModel svm)
                {
                    RemoveStatePointViewModel(svm, addressesToUnsubscribe);
                    continue;
                }

                if (favoriteItem is DoNotDisturbViewModel dndvm)
                {
                    RemoveDoNotDisturbViewModel(dndvm, addressesToUnsubscribe);
                    continue;
                }
            }

            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Seeds the list from each handler's current items, then attaches update events before
        /// starting the loads. Any update a load raises therefore reaches the handlers below. The
        /// key check in the Add helpers prevents duplicates if an item arrives both from the seed
        /// and from an update.
        /// </summary>
        private void InitFavoriteListHandling()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(InitFavoriteListHandling));
                return;
            }

            // Contacts are taken only from what the contact handler already holds; unlike the
            // other three kinds, no load is started for them here.
            var favoriteContacts =
                contactHandler.CurrentContacts.Where(cvm => cvm.IsFavorite).ToArray();

            logger.Debug("'{0}' favorite contacts found.", favoriteContacts.Length);

            // One list gathers addresses from all four kinds, so a single Subscribe call covers
            // the initial list.
            var addressesToSubscribe = new List<string>();

            foreach (var contact in favoriteContacts)
            {
                AddContactViewModel(contact, addressesToSubscribe);
            }

            // Doormatic favourites, their update event and their loading exist only for
            // OfflineTallavelApp, matching DisplayDoormaticFavorites and ContextMenuEnabled.
            if (appCommons.ApplicationType.Equals(AppType.OfflineTallavelApp))
            {
                var favoriteDoormatic = doormaticHandler.CurrentDoormatics.Where(dvm => dvm.IsFavorite).ToArray();
                logger.Debug("'{0}' favorite doormatics found.", favoriteDoormatic.Length);
                foreach (var doormatic in favoriteDoormatic)
                {
                    AddDoormaticViewModel(doormatic, addressesToSubscribe);
                }
            }

            var favoriteStatePoints =
                statePointHandler.CurrentStatePoints.Where(svm => svm.IsFavorite).ToArray();

            logger.Debug("'{0}' favorite statepoints found.", favoriteStatePoints.Length);

            foreach (var sp in favoriteStatePoints)
            {
                AddStatePointViewModel(sp, addressesToSubscribe);
            }

            var favoriteDoNotDisturb = doNotDisturbHandler.CurrentViewModels
                .Where(dndvm => dndvm.IsFavorite).ToArray();

            logger.Debug("'{0}' favorite DoNotDisturbs found", favoriteDoNotDisturb.Length);

            foreach (var dnd in favoriteDoNotDisturb)
            {
                AddDoNotDisturbViewModel(dnd, addressesToSubscribe);
            }

            // Doormatic updates are attached separately below, only for OfflineTallavelApp.
            contactHandler.ContactListUpdated += ContactHandler_ContactListUpdated;
            statePointHandler.StatePointListUpdated += StatePointHandler_StatePointListUpdated;
            doNotDisturbHandler.CurrentViewModelsUpdated += DoNotDisturbHandler_CurrentViewModelsUpdated;
            // Subscription happens before the loads start, so addresses of the already-known
            // favourites are subscribed even if a load later replaces the items.
            subscriptionHandler.Subscribe(addressesToSubscribe);
            statePointHandler.LoadStatePoints();
            doNotDisturbHandler.LoadDoNotDisturbStatePoints();

            if (appCommons.ApplicationType.Equals(AppType.OfflineTallavelApp))
            {
                doormaticHandler.DoormaticListUpdated += DoormaticHandler_DoormaticListUpdated;
                doormaticHandler.LoadDoormatics();
            }
        }

        /// <summary>
        /// Acts on SelectedFavorite and ignores the command parameter. A contact is dialled if the
        /// call handler allows it; a writable doormatic or state point has its value flipped. A
        /// do-not-disturb entry does nothing on double click.
        /// </summary>
        private void OnRowDoubleClicked(object parameter)
        {
            if (SelectedFavorite is ContactViewModel c)
            {
                if (callHandler.CanCall(c))
                {
                    logger.Trace("Initiating call");
                    callHandler.Dial(c.SystemId, c.CallNumber);
                }
                else
                {
                    logger.Debug("CallHandler.CanCall returned false");
                }
            }

            if (SelectedFavorite is DoormaticViewModel dvm)
            {
                // OnSliderValueChangeExecute repeats this check itself; this branch adds only the
                // trace message for the read-only case.
                if (dvm.IsReadOnly == false)
                {
                    OnSliderValueChangeExecute(dvm);
                }
                else
                {
                    logger.Trace("DoormaticViewModel was read only");
                }
            }

            if (SelectedFavorite is StatePointViewModel svm)
            {
                if (svm.IsReadOnly == false)
                {
                    OnSliderValueChangeExecute(svm);
                }
                else
                {
                    logger.Trace("StatePointViewModel was read");
                }
            }
        }

        /// <summary>
        /// Builds the menu for the command parameter, not for SelectedFavorite. A contact gets
        /// RemoveFromFavorites, plus Call if dialling is allowed. A doormatic, do-not-disturb entry
        /// or state point gets one switch action, but only if it is writable and the handler
        /// confirms permission. If it is read-only or denied, the menu stays empty.
        /// </summary>
        private async void OnContextActionsOpeningCommand(object parameter)
        {
            if (!ContextMenuEnabled)
            {
                return;
            }

            logger.Trace("Start building context menu");
            // The old entries are cleared before any await, so a menu from a previous item is
            // never shown while permission checks are pending.
            ContextActions.Clear();

            var executor = new RelayCommand(ContextMenuExecutor);
            var contextAction = ContextAction.RemoveFromFavorites;
            var translate =
                Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);

            if (parameter is ContactViewModel contact)
            {
                ContextActions.Add(new TallavelContextMenuItem<object>(contextAction, translate, executor, contact));

                if (callHandler.CanCall(contact))
                {
                    contextAction = ContextAction.Call;
                    translate = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<object>(contextAction, translate, executor, contact));
                }

                return;
            }

            if (parameter is DoormaticViewModel doormaticViewModel)
            {
                var isReadOnly = doormaticViewModel.IsReadOnly;

                if (!isReadOnly)
                {
                    // ConfigureAwait(true) resumes on the captured context, which keeps the later
                    // ContextActions.Add on the thread the bound collection belongs to.
                    isReadOnly = !await doormaticHandler
                        .CanToggleDoormatic(
                            doormaticViewModel.SystemId,
                            doormaticViewModel.Address)
                        .ConfigureAwait(true);
                }

                if (isReadOnly)
                {
                    return;
                }

                // The label follows the current state: a doormatic whose Value is true is offered
                // DisableDoormatic, otherwise EnableDoormatic.
                contextAction = ContextAction.EnableDoormatic;

                if (doormaticViewModel.Value)
                {
                    contextAction = ContextAction.DisableDoormatic;
                }

                translate = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<object>(contextAction, translate, executor, doormaticViewModel));
                return;
            }

            if (parameter is DoNotDisturbViewModel doNotDisturbViewModel)
            {
                var isReadOnly = doNotDisturbViewModel.IsReadOnly;

                if (!isReadOnly)
                {
                    isReadOnly = !await doNotDisturbHandler
                        .CanSwitchDoNotDisturb(
                            doNotDisturbViewModel.SystemId,
                            doNotDisturbViewModel.Address)
                        .ConfigureAwait(true);
                }

                if (isReadOnly)
                {
                    return;
                }

                // Same rule as for doormatics: a Value of true offers DisableDoNotDisturb, false
                // offers EnableDoNotDisturb.
                contextAction = ContextAction.EnableDoNotDisturb;

                if (doNotDisturbViewModel.Value)
                {
                    contextAction = ContextAction.DisableDoNotDisturb;
                }

                translate = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<object>(contextAction, translate, executor, doNotDisturbViewModel));
                return;
            }

            if (parameter is StatePointViewModel svm)
            {
                var isReadOnly = svm.IsReadOnly;

                if (!isReadOnly)
                {
                    isReadOnly = !await statePointHandler
                        .CanToggleStatePoint(svm.SystemId, svm.Address)
                        .ConfigureAwait(true);
                }

                if (isReadOnly)
                {
                    return;
                }

                // A plain state point gets ToggleValue. DoorOpener becomes OpenDoor and DoorLight
                // becomes SwitchDoorLight, and each of these asks the handler for permission again
                // before its entry is added.
                contextAction = ContextAction.ToggleValue;
                var isPermitted = true;
                if (svm.StatePointType == StatePointType.DoorOpener)
                {
                    contextAction = ContextAction.OpenDoor;
                    isPermitted = await statePointHandler.CanToggleStatePoint(svm.SystemId, svm.Address).ConfigureAwait(true);
                }
                else if (svm.StatePointType == StatePointType.DoorLight)
                {
                    contextAction = ContextAction.SwitchDoorLight;
                    isPermitted = await statePointHandler.CanToggleStatePoint(svm.SystemId, svm.Address).ConfigureAwait(true);
                }

                if (isPermitted)
                {
                    translate = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<object>(contextAction, translate, executor, svm));
                }
            }

            // Reached only for state points and for parameters of no known type; the other
            // branches return earlier.
            logger.Trace("building context menu finished.");
        }

        /// <summary>
        /// Runs the chosen menu entry. ContextItems.Key holds the ContextAction and Item holds the
        /// target view model, as set when the menu was built. For every kind, RemoveFromFavorites
        /// drops the item from the list, clears its IsFavorite flag, removes the favourite through
        /// the favorite handler and unsubscribes its address.
        /// </summary>
        private void ContextMenuExecutor(object parameter)
        {
            if (!(parameter is TallavelContextMenuItem<object> menuItem))
            {
                return;
            }

            logger.Trace("Executing context menu action");

            if (menuItem.Item is ContactViewModel cvm)
            {
                // CanCall is checked again at execution time, because the menu may have been built
                // while dialling was still allowed.
                if (menuItem.ContextItems.Key.Equals(ContextAction.Call) && callHandler.CanCall(cvm))
                {
                    callHandler.Dial(cvm.SystemId, cvm.CallNumber);
                }

                if (menuItem.ContextItems.Key.Equals(ContextAction.RemoveFromFavorites))
                {
                    logger.Trace("Removing '{0}' from favorites", cvm);
                    // A null address list makes the helper skip address collection; the single
                    // address is unsubscribed directly below instead.
                    RemoveContactViewModel(cvm, null);
                    cvm.IsFavorite = false;
                    favoriteHandler.RemoveFavorite(cvm.Key);
                    subscriptionHandler.Unsubscribe(cvm.PresenceAddress);
                }

                return;
            }

            if (menuItem.Item is DoormaticViewModel dvm)
            {
                // A read-only doormatic ignores every action, including removal from favourites.
                if (dvm.IsReadOnly)
                {
                    return;
                }

                if (menuItem.ContextItems.Key.Equals(ContextAction.EnableDoormatic) ||
                    menuItem.ContextItems.Key.Equals(ContextAction.DisableDoormatic))
                {
                    OnSliderValueChangeExecute(dvm);
                }

                if (menuItem.ContextItems.Key.Equals(ContextAction.RemoveFromFavorites))
                {
                    logger.Trace("Removing '{0}' from favorites", dvm);
                    RemoveDoormaticViewModel(dvm, null);
                    dvm.IsFavorite = false;
                    favoriteHandler.RemoveFavorite(dvm.Key);
                    subscriptionHandler.Unsubscribe(dvm.Address);
                }

                return;
            }

            if (menuItem.Item is DoNotDisturbViewModel dndvm)
            {
                if (dndvm.IsReadOnly)
                {
                    return;
                }

                if (menuItem.ContextItems.Key.Equals(ContextAction.EnableDoNotDisturb) ||
                    menuItem.ContextItems.Key.Equals(ContextAction.DisableDoNotDisturb))
                {
                    OnSliderValueChangeExecute(dndvm);
                }

                if (menuItem.ContextItems.Key.Equals(ContextAction.RemoveFromFavorites))
                {
                    logger.Trace("Removing '{0}' from favorites", dndvm);
                    RemoveDoNotDisturbViewModel(dndvm, null);
                    dndvm.IsFavorite = false;
                    favoriteHandler.RemoveFavorite(dndvm.Key);
                    subscriptionHandler.Unsubscribe(dndvm.Address);
                }

                return;
            }

            if (menuItem.Item is StatePointViewModel svm)
            {
                if (svm.IsReadOnly)
                {
                    return;
                }

                // Removal is handled first and returns, so it never also toggles the state point.
                if (menuItem.ContextItems.Key.Equals(ContextAction.RemoveFromFavorites))
                {
                    logger.Trace("Removing '{0}' from favorites", svm);
                    RemoveStatePointViewModel(svm, null);
                    svm.IsFavorite = false;
                    favoriteHandler.RemoveFavorite(svm.Key);
                    subscriptionHandler.Unsubscribe(svm.Address);
                    return;
                }

                // Door openers and door lights go through the path that re-reads the current state
                // point; other types are flipped as if by the slider.
                if (svm.StatePointType == StatePointType.DoorOpener || svm.StatePointType == StatePointType.DoorLight)
                {
                    OnTriggerLightOrOpenerCommand(svm);
                    return;
                }

                OnSliderValueChangeExecute(svm);
            }
        }

        /// <summary>
        /// Called from the state point handler, possibly on another thread. It re-posts itself with
        /// the same sender and arguments to the dispatcher, then applies the diff there. Added
        /// items are shown only if they are favourites. Deleted items are removed whether or not
        /// they are favourites, since the Remove helper ignores anything not in the list.
        /// </summary>
        private void StatePointHandler_StatePointListUpdated(object sender, ListUpdatedEventArgs<StatePointViewModel> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<StatePointViewModel>>(StatePointHandler_StatePointListUpdated), new object[] { sender, e });
                return;
            }

            logger.Debug("StatePointList update received.");

            var addressesToSubscribe = new List<string>();
            var addressesToUnsubscribe = new List<string>();

            foreach (var cvm in e.AddedItems.Where(cvm => cvm.IsFavorite))
            {
                AddStatePointViewModel(cvm, addressesToSubscribe);
            }

            foreach (var cvm in e.DeletedItems)
            {
                RemoveStatePointViewModel(cvm, addressesToUnsubscribe);
            }

            subscriptionHandler.Subscribe(addressesToSubscribe);
            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Same pattern as the state point update: marshal to the dispatcher, add new favourites,
        /// remove deleted items, then make one Subscribe and one Unsubscribe call.
        /// </summary>
        private void DoNotDisturbHandler_CurrentViewModelsUpdated(object sender, ListUpdatedEventArgs<DoNotDisturbViewModel> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<DoNotDisturbViewModel>>(DoNotDisturbHandler_CurrentViewModelsUpdated), new object[] { sender, e });
                return;
            }

            logger.Debug("DoNotDisturbList update received");

            var addressesToSubscribe = new List<string>();
            var addressesToUnsubscribe = new List<string>();

            foreach (var cvm in e.AddedItems.Where(cvm => cvm.IsFavorite))
            {
                AddDoNotDisturbViewModel(cvm, addressesToSubscribe);
            }

            foreach (var cvm in e.DeletedItems)
            {
                RemoveDoNotDisturbViewModel(cvm, addressesToUnsubscribe);
            }

            subscriptionHandler.Subscribe(addressesToSubscribe);
            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Attached only for OfflineTallavelApp; it follows the same add, remove and subscribe
        /// pattern as the other list-update handlers.
        /// </summary>
        private void DoormaticHandler_DoormaticListUpdated(object sender, ListUpdatedEventArgs<DoormaticViewModel> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<DoormaticViewModel>>(DoormaticHandler_DoormaticListUpdated), new object[] { sender, e });
                return;
            }

            logger.Debug("DoormaticList update received");

            var addressesToSubscribe = new List<string>();
            var addressesToUnsubscribe = new List<string>();

            foreach (var cvm in e.AddedItems.Where(cvm => cvm.IsFavorite))
            {
                AddDoormaticViewModel(cvm, addressesToSubscribe);
            }

            foreach (var cvm in e.DeletedItems)
            {
                RemoveDoormaticViewModel(cvm, addressesToUnsubscribe);
            }

            subscriptionHandler.Subscribe(addressesToSubscribe);
            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Works on the contact-specific event arguments, AddedContacts and DeletedContacts, in the
        /// same way as the other list-update handlers.
        /// </summary>
        private void ContactHandler_ContactListUpdated(object sender, ContactListUpdatedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ContactListUpdatedEventArgs>(ContactHandler_ContactListUpdated), new object[] { sender, e });
                return;
            }

            logger.Debug("ContactList update received");

            var addressesToSubscribe = new List<string>();
            var addressesToUnsubscribe = new List<string>();

            foreach (var cvm in e.AddedContacts.Where(cvm => cvm.IsFavorite))
            {
                AddContactViewModel(cvm, addressesToSubscribe);
            }

            foreach (var cvm in e.DeletedContacts)
            {
                RemoveContactViewModel(cvm, addressesToUnsubscribe);
            }

            subscriptionHandler.Subscribe(addressesToSubscribe);
            subscriptionHandler.Unsubscribe(addressesToUnsubscribe);
        }

        /// <summary>
        /// Ignores a contact whose Key matches, without regard to case, a contact already in the
        /// list; for example, "Room1" and "room1" count as the same. Only contacts are compared, so
        /// a state point with the same Key does not block the add. Room contacts are shown but
        /// their presence address is not collected.
        /// </summary>
        private void AddContactViewModel(ContactViewModel contactViewModel, ICollection<string> addressList)
        {
            if (FavoriteList.OfType<ContactViewModel>().Any(cvm =>
                cvm.Key.Equals(contactViewModel.Key, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            logger.Trace("Adding '{0}' to list", contactViewModel.Key);

            FavoriteList.Add(contactViewModel);

            if (contactViewModel.ContactType == ContactType.Room)
            {
                return;
            }

            addressList.Add(contactViewModel.PresenceAddress);
        }

        /// <summary>
        /// Do-not-disturb entries are deduplicated by Key, like contacts, and their Address is
        /// always collected for subscription.
        /// </summary>
        private void AddDoNotDisturbViewModel(DoNotDisturbViewModel dndViewModel, ICollection<string> addressesToSubscribe)
        {
            if (FavoriteList.OfType<DoNotDisturbViewModel>().Any(cvm =>
                cvm.Key.Equals(dndViewModel.Key, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            logger.Trace("Adding '{0}' to list", dndViewModel.Key);

            FavoriteList.Add(dndViewModel);
            addressesToSubscribe.Add(dndViewModel.Address);
        }

        /// <summary>
        /// Doormatic entries are deduplicated by Key against other doormatics only, and their
        /// Address is collected for subscription.
        /// </summary>
        private void AddDoormaticViewModel(DoormaticViewModel doormaticViewModel, ICollection<string> addressList)
        {
            if (FavoriteList.OfType<DoormaticViewModel>().Any(dvm =>
                dvm.Key.Equals(doormaticViewModel.Key, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            logger.Trace("Adding '{0}' to list", doormaticViewModel.Key);

            FavoriteList.Add(doormaticViewModel);
            addressList.Add(doormaticViewModel.Address);
        }

        /// <summary>
        /// State point entries are deduplicated by Key against other state points only, and their
        /// Address is collected for subscription.
        /// </summary>
        private void AddStatePointViewModel(StatePointViewModel statePointViewModel, ICollection<string> addressList)
        {
            if (FavoriteList.OfType<StatePointViewModel>().Any(stvm =>
                stvm.Key.Equals(statePointViewModel.Key, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            logger.Trace("Adding '{0}' to list", statePointViewModel.Key);

            FavoriteList.Add(statePointViewModel);
            addressList.Add(statePointViewModel.Address);
        }

        /// <summary>
        /// Does nothing for an item not in the list, so repeated or unknown deletions cause no
        /// extra unsubscribe. With a null addressList the item is removed but no address is
        /// collected.
        /// </summary>
        private void RemoveContactViewModel(ContactViewModel contactViewModel, ICollection<string> addressList)
        {
            // Contains uses the item's Equals rather than the key comparison used when adding, so
            // a different instance with the same Key may not be found.
            if (!FavoriteList.Contains(contactViewModel))
            {
                return;
            }

            logger.Trace("Removing '{0}' from list", contactViewModel.Key);

            FavoriteList.Remove(contactViewModel);
            addressList?.Add(contactViewModel.PresenceAddress);
        }

        private void RemoveDoormaticViewModel(DoormaticViewModel doormaticViewModel, ICollection<string> addressList)
        {
            if (!FavoriteList.Contains(doormaticViewModel))
            {
                return;
            }

            logger.Trace("Removing '{0}' from list", doormaticViewModel.Key);

            FavoriteList.Remove(doormaticViewModel);
            addressList?.Add(doormaticViewModel.Address);
        }

        private void RemoveStatePointViewModel(StatePointViewModel statePointViewModel, ICollection<string> addressList)
        {
            if (!FavoriteList.Contains(statePointViewModel))
            {
                return;
            }

            logger.Trace("Removing '{0}' from list", statePointViewModel.Key);

            FavoriteList.Remove(statePointViewModel);
            addressList?.Add(statePointViewModel.Address);
        }

        /// <summary>
        /// The parameter is named statePointViewModel but holds a DoNotDisturbViewModel; otherwise
        /// this behaves like the other Remove helpers.
        /// </summary>
        private void RemoveDoNotDisturbViewModel(DoNotDisturbViewModel statePointViewModel,
                                                 ICollection<string> addressList)
        {
            if (!FavoriteList.Contains(statePointViewModel))
            {
                return;
            }

            logger.Trace("Removing '{0}' from list", statePointViewModel.Key);

            FavoriteList.Remove(statePointViewModel);
            addressList?.Add(statePointViewModel.Address);
        }

        /// <summary>
        /// Flips the value of a doormatic, state point or do-not-disturb item through its handler,
        /// requesting the inverse of the current Value. Marking the item read-only and
        /// transitioning before the await makes a second click during the request return at the
        /// IsReadOnly check. On success nothing is reset here. On failure the flags are reset only
        /// if IsTransitioning is still set, and OnPropertyChanged("Value") is raised on this view
        /// model.
        /// </summary>
        private async void OnSliderValueChangeExecute(object viewModel)
        {
            if (viewModel is DoormaticViewModel dvm)
            {
                if (dvm.IsReadOnly)
                {
                    return;
                }

                dvm.IsReadOnly = true;
                dvm.IsTransitioning = true;
                logger.Debug("Triggering doormatic change for '{0}' to '{1}'", dvm.Key, dvm.Value);
                // ConfigureAwait(false) lets the continuation run off the dispatcher thread, so
                // the flag resets and notification below may happen on a pool thread.
                var success = await doormaticHandler.SwitchDoormatic(dvm.SystemId, dvm.Address, !dvm.Value)
                    .ConfigureAwait(false);

                if (!success)
                {
                    logger.Debug("Unable to change value of StatePoint '{0}'", dvm.Key);
                    if (dvm.IsTransitioning)
                    {
                        dvm.IsReadOnly = false;
                        dvm.IsTransitioning = false;
                    }

                    OnPropertyChanged("Value");
                }

                return;
            }

            if (viewModel is StatePointViewModel svm)
            {
                if (svm.IsReadOnly)
                {
                    return;
                }

                svm.IsReadOnly = true;
                svm.IsTransitioning = true;
                var success = await statePointHandler.SwitchStatePoint(svm.SystemId, svm.Address, !svm.Value, 500)
                    .ConfigureAwait(false);

                if (!success)
                {
                    logger.Debug("Unable to change value of StatePoint '{0}'", svm.Key);
                    if (svm.IsTransitioning)
                    {
                        svm.IsReadOnly = false;
                        svm.IsTransitioning = false;
                    }

                    OnPropertyChanged("Value");
                }

                return;
            }

            if (viewModel is DoNotDisturbViewModel dndvm)
            {
                if (dndvm.IsReadOnly)
                {
                    return;
                }

                dndvm.IsReadOnly = true;
                dndvm.IsTransitioning = true;
                var success = await doNotDisturbHandler.SwitchDoNotDisturb(dndvm.SystemId, dndvm.Address, !dndvm.Value)
                    .ConfigureAwait(false);

                if (!success)
                {
                    logger.Warn("Unable to change the value of DND statepoint '{0}'.", dndvm.Key);
                    if (dndvm.IsTransitioning)
                    {
                        dndvm.IsReadOnly = false;
                        dndvm.IsTransitioning = false;
                    }

                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Re-reads the state point from the handler instead of trusting the passed instance, and
        /// denies the action if none is returned or it is read-only. It then requests the inverse
        /// of the fresh Value. Unlike the slider path, it sets no read-only or transitioning flags,
        /// so repeated triggers are not blocked here.
        /// </summary>
        private async void OnTriggerLightOrOpenerCommand(object parameter)
        {
            if (!(parameter is StatePointViewModel svm))
            {
                return;
            }

            logger.Trace("Triggering door opener/light");

            var currentStatePoint =
                await statePointHandler.GetStatepointViewModel(svm.SystemId, svm.Address).ConfigureAwait(false);

            if (currentStatePoint == null || currentStatePoint.IsReadOnly)
            {
                logger.Debug(
                    svm.StatePointType == StatePointType.DoorOpener
                        ? "DoorOpener '{0}', permission denied."
                        : "DoorLight '{0}', permission denied.",
                    svm);

                return;
            }

            await statePointHandler.SwitchStatePoint(currentStatePoint.SystemId, currentStatePoint.Address,
                !currentStatePoint.Value, 500).ConfigureAwait(false);
        }

        /// <summary>
        /// A contact selection becomes the call handler's selected contact with selection type
        /// Favorites; other selections leave the call handler unchanged. Dragging is allowed only
        /// for a contact that is not the user, has no active do-not-disturb, and is neither
        /// OutOfOrder nor OutOfRange.
        /// </summary>
        private void OnSelectedFavoriteChanged()
        {
            if (SelectedFavorite is ContactViewModel cvm)
            {
                callHandler.SelectedContact = cvm;
                callHandler.CurrentSelectionType = SelectionType.Favorites;

                DragIsPossible = !cvm.IsUser && !cvm.IsDndActive && cvm.Status != ContactStatus.OutOfOrder && cvm.Status != ContactStatus.OutOfRange;
            }
            else
            {
                DragIsPossible = false;
            }

            // Raised even when the setter above already raised it, so bindings refresh even if the
            // value did not change.
            OnPropertyChanged("DragIsPossible");
        }

        /// <summary>
        /// Deflects an incoming call dragged onto a favourite contact. Each check returns silently,
        /// so an unsuitable drop simply has no effect. For example, an incoming call from number
        /// "201" dropped on a contact whose CallNumber is "201" is ignored, as is any call not in
        /// the Incoming state.
        /// </summary>
        private void OnDroppedCommandExecute(object parameter)
        {
            if (!(parameter is DragDropObject ddo))
            {
                return;
            }

            if (!(ddo.DragObject is CallViewModel draggedItem))
            {
                return;
            }

            if (!(ddo.DropObject is ContactViewModel dropTarget))
            {
                return;
            }

            if (draggedItem.CallState != AccessCallState.Incoming)
            {
                return;
            }

            // The target must be reachable: not the user, not a door station, not the caller's own
            // number (compared without regard to case), without active do-not-disturb, and neither
            // OutOfOrder nor OutOfRange.
            if (dropTarget.IsUser ||
                dropTarget.ContactType == ContactType.DoorStation ||
                dropTarget.CallNumber.Equals(draggedItem.CallNumber, StringComparison.OrdinalIgnoreCase) ||
                dropTarget.IsDndActive ||
                dropTarget.Status == ContactStatus.OutOfOrder ||
                dropTarget.Status == ContactStatus.OutOfRange)
            {
                return;
            }

            callHandler.DeflectCall(draggedItem, dropTarget);
        }
    }
#pragma warning restore VSTHRD100 // Avoid async void methods
}
