/*
 * Presents the doormatic items of a doormatic handler as a page list and lets the user switch them
 * and mark them as favorites. Opening the page runs InitDoormaticListHandling on the dispatcher
 * thread: it matches the handler's current items to the visible list by key, subscribes to the
 * list-updated event, subscribes the datapoint addresses of new entries and asks the handler to
 * load doormatics. Later changes arrive through DoormaticHandler_DoormaticListUpdated. Closing the
 * page detaches the event, unsubscribes every visible address and empties the list, so the next
 * opening starts again from an empty list. Row, slider, favorite and context-menu commands all end
 * in OnSliderValueChangedExecute or OnFavoriteChangedExecute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Collections;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;

namespace Tallavel.Access.Commons.SystemFunctions.ViewModels
{
    /// <summary>
    /// Doormatics page view model.
    /// </summary>
    public class SystemFunctionsDoormaticsViewModel : PageViewModelBase
    {
        /// <summary>
        /// The current <see cref="ILog"/>.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        // Business handlers
        // ----------
        private readonly IContactHandler contactHandler;
        /// <summary>
        /// Supplies the current items, the list-updated event, loading, switching and the
        /// CanToggleDoormatic check used by the context menu.
        /// </summary>
        private readonly IDoormaticHandler doormaticHandler;
        private readonly AppCommons appCommons;
        /// <summary>
        /// Receives the Address values of items as they enter or leave the visible list.
        /// </summary>
        private readonly ISubscriptionHandler subscriptionHandler;
        private readonly IFavoriteHandler favoriteHandler;

        // Backing fields
        // ----------

        // The currently selected doormatic item
        private DoormaticViewModel selectedDoormatic;
        /// <summary>
        /// Copied from appCommons.EnableFavorites each time the list handling is initialized; it
        /// decides whether the context menu offers a favorite action.
        /// </summary>
        private bool isFavoriteEnabled;
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemFunctionsDoormaticsViewModel"/> class.
        /// </summary>
        /// <param name="businessHandlerFactory">the business handler factory.</param>
        /// <param name="appCommons">The AppCommon model.</param>
        public SystemFunctionsDoormaticsViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
        {
            // All four handlers come from this factory, so a null is rejected here before any
            // Create call is made.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            // Init business handlers
            // ----------
            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.doormaticHandler = businessHandlerFactory.CreateDoormaticHandler();
            this.subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            // Read later by ContextMenuEnabled and InitDoormaticListHandling, not only in the
            // constructor.
            this.appCommons = appCommons;

            // Init commands
            // ----------
            ContextActionsOpeningCommand = new RelayCommand<DoormaticViewModel>(OnContextActionsOpeningCommand);
            // A double click switches the clicked row, but only when some row is selected.
            RowDoubleClickCommand = new RelayCommand<DoormaticViewModel>(OnRowDoubleClicked);
            FavoriteChangedCommand = new RelayCommand<DoormaticViewModel>(OnFavoriteChangedExecute);
            // The slider does not pass a target value; the handler is asked for the opposite of
            // the item's current Value.
            SliderValueChangedCommand = new RelayCommand<DoormaticViewModel>(OnSliderValueChangedExecute);
        }

        /// <summary>
        /// Gets the collection of context menu actions.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<DoormaticViewModel>> ContextActions { get; } = new ObservableCollection<TallavelContextMenuItem<DoormaticViewModel>>();

        /// <summary>
        /// Gets the visible collection of doormatic items.
        /// </summary>
        public ObservableCollection<DoormaticViewModel> DoormaticList { get; } = new ObservableCollection<DoormaticViewModel>();

        /// <inheritdoc />
        public override string DisplayName => "SystemFunctionsDoormaticsViewModel";

        /// <summary>
        /// Gets or sets the current selected DoormaticViewModell.
        /// </summary>
        public DoormaticViewModel SelectedDoormatic
        {
            get => selectedDoormatic;
            set
            {
                // Setting the same item again raises no change notification.
                if (Equals(selectedDoormatic, value))
                {
                    return;
                }

                selectedDoormatic = value;
                // Raises the change notification so bindings to the selection refresh.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the app has the context menu activated.
        /// </summary>
        public bool ContextMenuEnabled => appCommons.ApplicationType == AppType.App;

        /// <summary>
        /// Gets a value indicating whether favorites are enabled in this page.
        /// </summary>
        public bool IsFavoriteEnabled
        {
            get
            {
                return isFavoriteEnabled;
            }

            set
            {
                // Same-value guard so no needless notification is raised.
                if (isFavoriteEnabled == value)
                {
                    return;
                }

                isFavoriteEnabled = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
            }
        }

        /// <summary>
        /// Gets the command, that is executed, when the context menu opens.
        /// </summary>
        public ICommand ContextActionsOpeningCommand { get; }

        /// <summary>
        /// Gets the command, that is executed, when someone clicks onto a row.
        /// </summary>
        public ICommand RowDoubleClickCommand { get; }

        /// <summary>
        /// Gets the command, that is executed, when the favoritecheckbox changes.
        /// </summary>
        public ICommand FavoriteChangedCommand { get; }

        /// <summary>
        /// Gets the command, that is executed, when the slider value changes.
        /// </summary>
        public ICommand SliderValueChangedCommand { get; }

        /// <inheritdoc />
        public override bool IsValid()
        {
            // The page has no user input to check, so it always reports valid.
            return true;
        }

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            // The base class runs first, and then the list is rebuilt and subscribed.
            base.PageWillBeOpened();
            InitDoormaticListHandling();
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();
            // The base class runs first, and then the handler event, subscriptions and visible
            // list are released.
            ReleaseDoormaticListHandling();
        }

        /// <summary>
        /// Initialize the doormatic list handling.
        /// </summary>
        private void InitDoormaticListHandling()
        {
            // DoormaticList is an ObservableCollection meant for binding, so it is changed only on
            // the dispatcher thread; a call from another thread queues itself with BeginInvoke and
            // returns at once, so the work happens later, not before this call returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(InitDoormaticListHandling));
                return;
            }

            // Remove any leftover event handlers
            doormaticHandler.DoormaticListUpdated -= DoormaticHandler_DoormaticListUpdated;

            // Handle already initialized data as updates
            var addedItems = doormaticHandler.CurrentDoormatics
                .Where(c => DoormaticList?.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase)) == false)
                .ToArray();

            // All three sets are built with ToArray before the list is changed, so the loops below
            // never modify the collection they enumerate. Keys match case-insensitively. Example:
            // current {A, B}, visible {b, C}: A is added and C is removed. b counts as updated
            // only if its Value, its DisplayName (ignoring case) or its IsReadOnly differs. A null
            // CurrentDoormatics makes the ?. comparisons null, so nothing is removed or updated.
            var removedItems = DoormaticList
                .Where(c => doormaticHandler.CurrentDoormatics?.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase)) == false)
                .ToArray();

            var updatedItems = DoormaticList
                .Where(c => doormaticHandler.CurrentDoormatics?.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && (!c.Value.Equals(d.Value) || !c.DisplayName.Equals(d.DisplayName, StringComparison.OrdinalIgnoreCase) || !c.IsReadOnly.Equals(d.IsReadOnly))) == true)
                .ToArray();

            // Additions come first, then removals. Add and Remove each skip items that are already
            // present or already absent.
            logger.Debug("Adding '{0}' DoormaticViewModels to the visible collection", addedItems.Length);
            foreach (var item in addedItems)
            {
                AddDoormaticViewModel(item);
            }

            logger.Debug("Removing '{0}' DoormaticViewModels from the visible collection", removedItems.Length);
            foreach (var item in removedItems)
            {
                RemoveDoormaticViewModel(item);
            }

            logger.Debug("Updating '{0}' DoormaticViewModels in the visible collection", updatedItems.Length);
            foreach (var updateItem in updatedItems)
            {
                var itemIndex = DoormaticList.IndexOf(updateItem);
                // IndexOf returns -1 for an item not found in the list, and such items are
                // skipped.
                if (itemIndex >= 0)
                {
                    logger.Trace("Updating '{0}'", updateItem);
                    var item = DoormaticList[itemIndex];

                    item.IsReadOnly = updateItem.IsReadOnly;
                    item.DisplayName = updateItem.DisplayName;
                    item.Update(updateItem.Value);
                }
            }

            // Register to updates on the list
            doormaticHandler.DoormaticListUpdated += DoormaticHandler_DoormaticListUpdated;

            // Set before any later context-menu opening reads it. A change in appCommons shows up
            // only at the next page opening.
            IsFavoriteEnabled = appCommons.EnableFavorites;

            // Update the used datapoints at the backend
            HandleSubscriptions(addedItems, removedItems);

            // Loading is requested after the handler is attached, so an update raised through
            // DoormaticListUpdated is not missed.
            doormaticHandler.LoadDoormatics();
        }

        /// <summary>
        /// Handles the subscriptions
        /// </summary>
        /// <param name="addedDoormaticViewModels">the added doormatic view models.</param>
        /// <param name="deletedDoormaticViewModels">the deleted doormatic view models.</param>
        private void HandleSubscriptions(IEnumerable<DoormaticViewModel> addedDoormaticViewModels, IEnumerable<DoormaticViewModel> deletedDoormaticViewModels)
        {
            // Example: two added items and no removed ones give one Subscribe call with both
            // addresses and no Unsubscribe call. An empty list never calls the handler.
            var newDps = addedDoormaticViewModels.Select(dvm => dvm.Address).ToList();
            var deletedDps = deletedDoormaticViewModels.Select(dvm => dvm.Address).ToList();

            if (newDps.Any())
            {
                subscriptionHandler.Subscribe(newDps);
            }

            if (deletedDps.Any())
            {
                subscriptionHandler.Unsubscribe(deletedDps);
            }
        }

        /// <summary>
        /// Release the doormatic list handling.
        /// </summary>
        private void ReleaseDoormaticListHandling()
        {
            // Marshalled to the dispatcher thread for the same reason as initialization, and
            // likewise it runs later when called from another thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ReleaseDoormaticListHandling));
                return;
            }

            // Detaching first stops an update event from adding items while the list is being
            // unsubscribed and cleared.
            logger.Debug("Releasing StatePoint handling.");

            // Unsubscribe the event handling
            doormaticHandler.DoormaticListUpdated -= DoormaticHandler_DoormaticListUpdated;

            // The array snapshot collects every visible address, which covers the ones subscribed
            // by initialization and by updates.
            var datapointList = new System.Collections.Generic.List<string>(DoormaticList.ToArray().Select(x => x.Address));
            if (datapointList.Any())
            {
                // The list is cleared after this, so the next opening treats every current item as
                // added and subscribes it again.
                subscriptionHandler.Unsubscribe(datapointList);
            }

            // Clear the visible collection
            DoormaticList.Clear();
        }

        /// <summary>
        /// Removes the doormatic view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        private void RemoveDoormaticViewModel(DoormaticViewModel viewModel)
        {
            // Membership uses DoormaticViewModel equality, so removing an item that is already
            // absent does nothing.
            if (!DoormaticList.Contains(viewModel))
            {
                return;
            }

            logger.Debug("Removing DoormaticCIewModel '{0}' from the internal collection.", viewModel);
            DoormaticList.Remove(viewModel);
        }

        /// <summary>
        /// Adds the doormatic view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        private void AddDoormaticViewModel(DoormaticViewModel viewModel)
        {
            // The same item can come both from the initial comparison and from an update event.
            // This guard keeps it from appearing twice.
            if (DoormaticList.Contains(viewModel))
            {
                return;
            }

            // Appending keeps the order in which items arrive.
            logger.Debug("Adding DoormaticViewModel '{0}' to the internal collection.", viewModel);
            DoormaticList.Add(viewModel);
        }

        /// <summary>
        /// Handles the Doormatic-list update event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void DoormaticHandler_DoormaticListUpdated(object sender, ListUpdatedEventArgs<DoormaticViewModel> e)
        {
            // The sender and event arguments are passed along so the queued call handles the same
            // update on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<DoormaticViewModel>>(DoormaticHandler_DoormaticListUpdated), sender, e);
                return;
            }

            logger.Debug("DoormaticList update received.");

            // Process added items
            logger.Trace("Adding '{0}' DoormaticViewModels", e.AddedItems.Count);
            // Unlike initialization, the added, deleted and updated sets come straight from the
            // event arguments rather than from a key comparison.
            foreach (var item in e.AddedItems)
            {
                AddDoormaticViewModel(item);
            }

            // Process removed items
            logger.Trace("Removing '{0}' DoormaticViewModels", e.DeletedItems.Count);
            foreach (var item in e.DeletedItems)
            {
                RemoveDoormaticViewModel(item);
            }

            logger.Debug("Updating '{0}' DoormaricViewModels in the visible collection", e.UpdatedItems.Count);
            foreach (var updateItem in e.UpdatedItems)
            {
                // The values are copied onto the entry already in the list, so the bound row stays
                // in place instead of being replaced.
                var itemIndex = DoormaticList.IndexOf(updateItem);
                if (itemIndex >= 0)
                {
                    logger.Trace("Updating '{0}'", updateItem);
                    var item = DoormaticList[itemIndex];

                    item.IsReadOnly = updateItem.IsReadOnly;
                    item.DisplayName = updateItem.DisplayName;
                    item.Update(updateItem.Value);
                }
            }

            // Update the used datapoints at the backend
            HandleSubscriptions(e.AddedItems, e.DeletedItems);
        }

        /// <summary>
        /// The selection only acts as a guard here; the item switched is the command parameter, not
        /// SelectedDoormatic.
        /// </summary>
        private void OnRowDoubleClicked(DoormaticViewModel dvm)
        {
            // With no selected row the double click is ignored.
            if (SelectedDoormatic == null)
            {
                return;
            }

            logger.Debug("Rowdoubleclicked, using '{0}'", SelectedDoormatic);
            OnSliderValueChangedExecute(dvm);
        }

        /// <summary>
        /// Executed when context menu opens.
        /// </summary>
        /// <param name="doormaticViewModel">the doormatic view model.</param>
        private async void OnContextActionsOpeningCommand(DoormaticViewModel doormaticViewModel)
        {
            // Returning before Clear leaves ContextActions as it was, so the menu is only filled
            // when the application type is App.
            if (!ContextMenuEnabled)
            {
                return;
            }

            // Clear the collection
            ContextActions.Clear();

            // One command instance serves every entry. Each menu item carries its own action key
            // and target, which ContextMenuExecuteCommandHandler reads.
            var cmdHandler = new RelayCommand(ContextMenuExecuteCommandHandler);
            // Read-only items skip the asynchronous CanToggleDoormatic query because of
            // short-circuit evaluation. ConfigureAwait(true) resumes on the captured context, so
            // the Adds below run on the UI thread.
            if (!doormaticViewModel.IsReadOnly && await doormaticHandler.CanToggleDoormatic(doormaticViewModel.SystemId, doormaticViewModel.Address).ConfigureAwait(true))
            {
                string toolTip;
                // An item whose Value is true is offered DisableDoormatic, and one whose Value is
                // false is offered EnableDoormatic.
                if (doormaticViewModel.Value)
                {
                    toolTip = Translator<UIStrings>.Translate(nameof(UIStrings.DeactivateDoormatic), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<DoormaticViewModel>(ContextAction.DisableDoormatic, toolTip, cmdHandler, doormaticViewModel));
                }
                else
                {
                    toolTip = Translator<UIStrings>.Translate(nameof(UIStrings.ActivateDoormatic), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<DoormaticViewModel>(ContextAction.EnableDoormatic, toolTip, cmdHandler, doormaticViewModel));
                }
            }

            // At most two entries are offered: one switch action and one favorite action.
            if (IsFavoriteEnabled)
            {
                var favCmdType = ContextAction.AddToFavorites;
                if (doormaticViewModel.IsFavorite)
                {
                    favCmdType = ContextAction.RemoveFromFavorites;
                }

                // The enum name, AddToFavorites or RemoveFromFavorites, is used directly as the
                // UIStrings translation key.
                var favoritesTooltip = Translator<UIStrings>.Translate(favCmdType.ToString(), Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<DoormaticViewModel>(favCmdType, favoritesTooltip, cmdHandler, doormaticViewModel));
            }
        }

        /// <summary>
        /// Handles the commands of the context menu.
        /// </summary>
        /// <param name="parameter">the parameter containing information about the clicked point.</param>
        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            // Parameters that are not menu items of this type are ignored.
            if (!(parameter is TallavelContextMenuItem<DoormaticViewModel> item))
            {
                return;
            }

            // The Key of ContextItems holds the ContextAction chosen when the menu was built.
            switch (item.ContextItems.Key)
            {
                case ContextAction.DisableDoormatic:
                    // OnSliderValueChangedExecute sends the negation of Value, so the state being
                    // left is passed to Update first and the request then goes the intended way.
                    item.Item.Update(true);
                    OnSliderValueChangedExecute(item.Item);
                    break;

                case ContextAction.EnableDoormatic:
                    item.Item.Update(false);
                    OnSliderValueChangedExecute(item.Item);
                    break;

                // Switches to the opposite of whatever Value currently holds.
                case ContextAction.ToggleValue:
                    OnSliderValueChangedExecute(item.Item);
                    break;

                case ContextAction.AddToFavorites:
                    // OnFavoriteChangedExecute inverts IsFavorite, so it is first set to false.
                    // Example: false becomes true, and AddFavorite is called.
                    item.Item.IsFavorite = false;
                    OnFavoriteChangedExecute(item.Item);
                    break;

                case ContextAction.RemoveFromFavorites:
                    // Set to true, so the inversion yields false and RemoveFavorite is called.
                    item.Item.IsFavorite = true;
                    OnFavoriteChangedExecute(item.Item);
                    break;
            }
        }

        private void OnSliderValueChangedExecute(DoormaticViewModel dvm)
        {
            // This check covers the slider, the double click and the context menu, so a read-only
            // item is never switched by any of them.
            if (dvm.IsReadOnly)
            {
                return;
            }

            // Only the handler is asked to switch; the view model's own Value is not changed here.
            doormaticHandler.SwitchDoormatic(dvm.SystemId, dvm.Address, !dvm.Value);
        }

        private void OnFavoriteChangedExecute(DoormaticViewModel dvm)
        {
            // The local flag is inverted first, and its new value then decides whether the handler
            // adds or removes the key.
            dvm.IsFavorite = !dvm.IsFavorite;
            logger.Trace("IsFavorite of '{0}' has changed to '{1}'", dvm.Key, dvm.IsFavorite);

            if (dvm.IsFavorite)
            {
                // Stored under the item's Key with the Doormatic type, and RemoveFavorite needs
                // only that Key.
                favoriteHandler.AddFavorite(dvm.Key, FavoriteItemType.Doormatic);
            }
            else
            {
                favoriteHandler.RemoveFavorite(dvm.Key);
            }
        }
    }
}
