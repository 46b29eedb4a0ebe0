using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Tallavel.Access.Commons.Communication.ViewModels
{
    #region usings

    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.CallHandling;
    using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.BusinessLogic.FavoriteHandling;
    using Tallavel.Access.BusinessLogic.StatePointHandling;
    using Tallavel.Access.BusinessLogic.SubscriptionHandling;
    using Tallavel.Access.ControlLibrary.Commands;
    using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
    using Tallavel.Access.Localization.SupportedLanguages;
    using Tallavel.Access.Logging;
    using Tallavel.Access.Commons.Other;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using Gu.Localization;
    using Timer = System.Timers.Timer;

    #endregion usings

    /// <summary>
    /// View model of the contact list page.
    /// </summary>
    public class ContactListViewModel : PageViewModelBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly ICallHandler callHandler;

        /// <summary>
        /// Interval is 250 ms. With AutoReset set to false in the constructor, each Start raises
        /// Elapsed once.
        /// </summary>
        private readonly Timer dialSelectTimer = new Timer(250);

        private readonly Dispatcher dispatcher;
        private readonly IFavoriteHandler favoriteHandler;

        private bool contextMenuEnabled = true;
        private bool enableFavorites;

        private bool enablePresenceSubscription = true;
        private bool enableDotNotDisturbSubscription = true;
        private bool enableRedirectionSubscription = true;

        private bool isDragAndDropAllowed;

        /// <summary>
        /// Creates a new instance of this model.
        /// </summary>
        /// <param name="businessHandlerFactory">The businessHandlerFactory that is used as backbone</param>
        public ContactListViewModel(IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null) throw new ArgumentNullException("businessHandlerFactory");

            this.SubscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            this.ContactHandler = businessHandlerFactory.CreateContactHandler();
            this.callHandler = businessHandlerFactory.CreateCallHandler();
            // The dispatcher is captured from Application.Current at construction, so this model
            // can only be created while a WPF Application is running.
            this.dispatcher = Application.Current.Dispatcher;
            this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            this.StatePointHandler = businessHandlerFactory.CreateStatePointHandler();

            this.ContextActionsOpeningCommand = new RelayCommand(this.OnContextActionsOpeningExecute);
            this.RowDoubleClickCommand = new RelayCommand(param => this.OnRowDoubleClicked());
            this.DroppedCommand = new RelayCommand(this.OnDropExecutedCommand);
            this.GotFocusCommand = new RelayCommand(param => this.OnGotFocus());
            this.FavoriteChangedCommand = new RelayCommand<ContactViewModel>(this.OnFavoriteChangedExecute);

            this.dialSelectTimer.AutoReset = false;
        }

        /// <summary>
        /// Gets the constant displayname for this screen
        /// </summary>
        public override string DisplayName => "ContactListViewModel";

        /// <summary>
        /// Gets or sets a value indicating whether the contextual menu is enabled
        /// </summary>
        [DependsOn("SelectedContact")]
        public virtual bool ContextMenuEnabled
        {
            get => this.contextMenuEnabled;

            set
            {
                if (this.contextMenuEnabled == value) return;
                this.contextMenuEnabled = value;
                this.OnPropertyChanged(nameof(this.ContextMenuEnabled));
            }
        }

        /// <summary>
        /// Gets the list of contacts to be shown.
        /// </summary>
        public ObservableCollection<ContactViewModel> ContactList { get; } = new ObservableCollection<ContactViewModel>();

        /// <summary>
        /// Gets the list of iems for the contact-associated context menu
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<ContactViewModel>> ContextActions { get; } = new ObservableCollection<TallavelContextMenuItem<ContactViewModel>>();

        /// <summary>
        /// Gets the handler used for contacts
        /// </summary>
        public IContactHandler ContactHandler { get; }

        /// <summary>
        /// Gets the currently selected contact view model; a row picked in the list becomes the call
        /// handler's selected contact, which the double-click dials.
        /// </summary>
        public virtual ContactViewModel SelectedContact
        {
            get => this.callHandler.SelectedContact;
            set => this.callHandler.SelectedContact = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether favorite actions are offered in the contextual menu.
        /// </summary>
        public bool EnableFavorites
        {
            get => this.enableFavorites;

            set
            {
                if (this.enableFavorites == value) return;
                this.enableFavorites = value;
                this.OnPropertyChanged(nameof(this.EnableFavorites));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a subscription to any type of status updates is triggered
        /// </summary>
        public bool EnableSubscriptions
        {
            get => this.enableSubscriptions;
            set
            {
                if (this.enableSubscriptions == value) return;
                this.enableSubscriptions = value;
                this.OnPropertyChanged(nameof(this.EnableSubscriptions));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a subscription to presence updates is triggered
        /// </summary>
        public bool EnablePresenceSubscription
        {
            get => this.enablePresenceSubscription;
            set
            {
                if (this.enablePresenceSubscription == value) return;
                this.enablePresenceSubscription = value;
                this.OnPropertyChanged(nameof(this.EnablePresenceSubscription));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a subscription to dot not disturb updates is triggered
        /// </summary>
        public bool EnableDotNotDisturbSubscription
        {
            get => this.enableDotNotDisturbSubscription;
            set
            {
                if (this.enableDotNotDisturbSubscription == value) return;
                this.enableDotNotDisturbSubscription = value;
                this.OnPropertyChanged(nameof(this.EnableDotNotDisturbSubscription));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a subscription to redirection status updates is triggered
        /// </summary>
        public bool EnableRedirectionSubscription
        {
            get => this.enableRedirectionSubscription;
            set
            {
                if (this.enableRedirectionSubscription == value) return;
                this.enableRedirectionSubscription = value;
                this.OnPropertyChanged(nameof(this.EnableRedirectionSubscription));
            }
        }

        /// <summary>
        /// Gets the internal <see cref="IStatePointHandler"/>
        /// </summary>
        public IStatePointHandler StatePointHandler { get; }

        /// <summary>
        /// Gets or sets a value indicating whether dragging of contact-entries is allowed.
        /// </summary>
        public bool IsDragAndDropAllowed
        {
            get => this.isDragAndDropAllowed;
            set
            {
                if (this.isDragAndDropAllowed == value) return;
                this.isDragAndDropAllowed = value;
                this.OnPropertyChanged(nameof(this.IsDragAndDropAllowed));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a drop operation is allowed.
        /// </summary>
        public bool DropIsPossible => true;

        /// <summary>
        /// Gets the command executed on got-focus event of the DataGrid
        /// </summary>
        public ICommand GotFocusCommand { get; }

        /// <summary>
        /// Gets the command executed on row-double-click of the DataGrid
        /// </summary>
        public ICommand RowDoubleClickCommand { get; }

        /// <summary>
        /// Gets the command executed on opening of the contextual menu
        /// </summary>
        public ICommand ContextActionsOpeningCommand { get; }

        /// <summary>
        /// Gets the command executed on drop of an item
        /// </summary>
        public ICommand DroppedCommand { get; }

        /// <summary>
        /// Gets the command used to change the favorite state
        /// </summary>
        public ICommand FavoriteChangedCommand { get; }

        protected ISubscriptionHandler SubscriptionHandler { get; } // handler for subscriptions on updates

        #region BaseClass

        private bool enableSubscriptions = true;

        /// <summary>
        /// Indicates whether the model is ready and valid to be visualized
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// The base class opens first, then the list is filled and subscriptions start. Closing
        /// uses the same order in reverse.
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();
            this.InitContactListHandling();
        }

        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();
            this.ReleaseContactListHandling();
        }

        #endregion BaseClass

        #region Contact List Handling

        /// <summary>
        /// Initializes the contactlist and subscribes to updates
        /// </summary>
        private void InitContactListHandling()
        {
            // Off the UI thread this re-posts itself, so the bound ObservableCollection is only
            // changed on the dispatcher thread. The posted call runs later, after the caller has
            // returned.
            if (this.Dispatcher.CheckAccess())
            {
                logger.Debug("Initializing ContactList.");
                // The handler is detached before it is attached again further down, so repeated
                // opens never register it twice.
                this.ContactHandler.ContactListUpdated -= this.ContactHandler_ContactListUpdated;

                this.ContactList.Clear();
                foreach (var item in this.ContactHandler.CurrentContacts)
                {
                    this.AddContactViewModel(item);
                }

                // With subscriptions disabled, neither ManageSubscriptions nor the update handler
                // is set up. The list then stays a snapshot of CurrentContacts.
                if (!this.EnableSubscriptions)
                    return;
                // The flags are combined. For example, with presence and redirection enabled and
                // do-not-disturb disabled, the result is PresenceSubscription |
                // RedirectionSubscription. If all three are off, None is passed but the update
                // handler is still attached.
                var subscriptions = ContactSubscriptions.None;
                if (this.EnablePresenceSubscription)
                {
                    subscriptions = subscriptions | ContactSubscriptions.PresenceSubscription;
                }
                if (this.EnableDotNotDisturbSubscription)
                {
                    subscriptions = subscriptions | ContactSubscriptions.DotNotDisturbSubscription;
                }
                if (this.EnableRedirectionSubscription)
                {
                    subscriptions = subscriptions | ContactSubscriptions.RedirectionSubscription;
                }
                this.ContactHandler.ManageSubscriptions(subscriptions);
                this.ContactHandler.ContactListUpdated += this.ContactHandler_ContactListUpdated;
                return;

            }
            this.Dispatcher.BeginInvoke(new Action(this.InitContactListHandling));
        }

        /// <summary>
        /// Releases the contactlist and unsubscribes to updates
        /// </summary>
        private void ReleaseContactListHandling()
        {
            if (this.Dispatcher.CheckAccess())
            {
                logger.Debug("Releasing ContactList.");
                // The handler is detached before clearing, so updates raised from here on no
                // longer refill the list. ManageSubscriptions(None) drops every subscription kind.
                this.ContactHandler.ContactListUpdated -= this.ContactHandler_ContactListUpdated;

                this.ContactList.Clear();
                this.ContactHandler.ManageSubscriptions(ContactSubscriptions.None);
                return;

            }
            this.Dispatcher.BeginInvoke(new Action(this.ReleaseContactListHandling));
        }

        /// <summary>
        /// Handler for updates of the contact list.
        /// Ensures that UpdatedContacts received from the BLL are available in UI thread
        /// and injects them into the UI presentation.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">The event args of the contact list update containing the update data</param>
        private void ContactHandler_ContactListUpdated(object sender, ContactListUpdatedEventArgs e)
        {
            // Off the UI thread, the handler re-posts itself with the same sender and args.
            // Additions are applied before deletions, so a contact listed in both parts of one
            // update ends up removed.
            if (this.dispatcher.CheckAccess())
            {
                logger.Debug("ContactList update received.");
                logger.Trace("Adding '{0}' contacts", e.AddedContacts.Count);
                foreach (var item in e.AddedContacts)
                {
                    this.AddContactViewModel(item);
                }
                logger.Trace("Removing '{0}' contacts", e.DeletedContacts.Count);
                foreach (var item in e.DeletedContacts)
                {
                    this.RemoveContactViewModel(item);
                }
                return;

            }
            this.dispatcher.BeginInvoke(
                new EventHandler<ContactListUpdatedEventArgs>(this.ContactHandler_ContactListUpdated),
                    sender,
                    e);
        }

        /// <summary>
        /// Adds the passed <see cref="ContactViewModel" /> to the internal list
        /// </summary>
        /// <param name="contact">The <see cref="ContactViewModel" /> which should be added.</param>
        protected virtual void AddContactViewModel(ContactViewModel contact)
        {
            // Contains uses the view model's equality, so a contact sent again is never listed
            // twice.
            if (this.ContactList.Contains(contact))
                return;

            this.ContactList.Add(contact);
        }

        /// <summary>
        /// Removes the passed <see cref="ContactViewModel" /> from the internal list.
        /// </summary>
        /// <param name="contact">The <see cref="ContactViewModel" /> which should be removed.</param>
        protected virtual void RemoveContactViewModel(ContactViewModel contact)
        {
            if (!this.ContactList.Contains(contact))
                return;

            this.ContactList.Remove(contact);
        }

        #endregion Contact List Handling

        #region Row Double Click

        /// <summary>
        /// Handler for a DataGrid row-double-click event
        /// </summary>
        private void OnRowDoubleClicked()
        {
            // A double-click dials only if a contact is selected, it is not Offline, CanCall is
            // true and the mode is not RemoteOnly.
            if (this.SelectedContact == null)
            {
                logger.Trace("No contact selected");
                return;
            }

            var selectedVM = this.SelectedContact;

            if (selectedVM.Status.Equals(ContactStatus.Offline))
            {
                logger.Trace("Contact was Offline or it's status Unknown.");
                return;
            }

            // CanCall is evaluated once, up front, so the trace below can tell which condition
            // blocked. If canCall is true, the RemoteOnly mode was the cause.
            var canCall = this.callHandler.CanCall(selectedVM);
            if (!this.callHandler.CurrentMode.Equals(SelectionMode.RemoteOnly) && canCall)
            {
                this.callHandler.Dial(selectedVM.SystemId, selectedVM.CallNumber);
                this.dialSelectTimer.Start();
                this.callHandler.CurrentSelectionType = SelectionType.DirectSelect;
            }
            else
            {
                logger.Trace(canCall ? $"CallHandler was in mode '{this.callHandler.CurrentMode}'" : "CallHandler.CanCall returned false");
            }
        }

        #endregion Row Double Click

        #region Context Menu

        /// <summary>
        /// The menu is cleared before the parameter is checked, so a non-contact parameter leaves
        /// it empty. Items are added in this order: Call, SwitchDoorLight, OpenDoor, favourite
        /// toggle.
        /// </summary>
        protected virtual async void OnContextActionsOpeningExecute(object parameter)
        {
            if (!this.ContextMenuEnabled)
            {
                return;
            }

            logger.Trace("Start building context menu");
            this.ContextActions.Clear();

            var viewModel = parameter as ContactViewModel;
            if (viewModel == null)
                return;

            var executor = new RelayCommand(this.ContextMenuExecuteCommandHandler);
            string actionName;

            if (this.callHandler.CanCall(viewModel))
            {
                actionName = Translator<UIStrings>.Translate("Call", Translator.CurrentCulture);
                this.ContextActions.Add(new TallavelContextMenuItem<ContactViewModel>(ContextAction.Call, actionName, executor, viewModel));
            }

            // Door light and door opener are offered only for Room contacts, and each only if its
            // state point can be toggled.
            if (viewModel.ContactType == ContactType.Room)
            {
                // ConfigureAwait(true) resumes on the UI context, so the following
                // ContextActions.Add runs on the dispatcher thread. Items after an await appear
                // once the check completes, possibly after the menu is already shown.
                if (await this.StatePointHandler.CanToggleStatePoint(viewModel.SystemId, viewModel.LightAddress).ConfigureAwait(true))
                {
                    actionName = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<ContactViewModel>(ContextAction.SwitchDoorLight, actionName, executor, viewModel));
                }

                if (await this.StatePointHandler.CanToggleStatePoint(viewModel.SystemId, viewModel.OpenerAddress).ConfigureAwait(true))
                {
                    actionName = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<ContactViewModel>(ContextAction.OpenDoor, actionName, executor, viewModel));
                }
            }

            if (!this.EnableFavorites)
            {
                return;
            }

            var action = ContextAction.AddToFavorites;
            if (viewModel.IsFavorite)
            {
                action = ContextAction.RemoveFromFavorites;
            }

            // The translation key is the enum name, AddToFavorites or RemoveFromFavorites, so
            // UIStrings needs entries with exactly those names.
            actionName = Translator<UIStrings>.Translate(action.ToString(), Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<ContactViewModel>(action, actionName, executor, viewModel));

            logger.Trace("building context menu finished.");
        }

        #endregion Context Menu

        #region DropOperation

        /// <summary>
        /// A call is handed on only if a call is dropped onto a contact and it is not room to room.
        /// The call must also be Authorized, and the target must be neither EntranceLocked nor
        /// Offline and must have a call number different from the call's.
        /// </summary>
        private void OnDropExecutedCommand(object parameter)
        {
            var upcastedDragDropObject = parameter as DragDropObject;

            var viewModel = upcastedDragDropObject?.DropObject as ContactViewModel;
            if (viewModel == null)
                return;

            var call = upcastedDragDropObject.DragObject as CallViewModel;

            if (call == null)
                return;

            // A call from a Room contact onto a Room contact is ignored. A call without a contact
            // passes this check.
            if (viewModel.ContactType == ContactType.Room && call.Contact != null && call.Contact.ContactType == ContactType.Room)
                return;

            if (call.CallState == AccessCallState.Authorized && viewModel.Status != ContactStatus.EntranceLocked && viewModel.Status != ContactStatus.Offline && viewModel.CallNumber != call.CallNumber)
                this.callHandler.DeflectCall(call, viewModel);
        }

        private void OnFavoriteChangedExecute(ContactViewModel cvm)
        {
            // IsFavorite is flipped first, then the new state is persisted: true adds the Key as a
            // Contact favourite, false removes it.
            cvm.IsFavorite = !cvm.IsFavorite;

            if (cvm.IsFavorite)
                this.favoriteHandler.AddFavorite(cvm.Key, FavoriteItemType.Contact);
            else
                this.favoriteHandler.RemoveFavorite(cvm.Key);
        }

        #endregion DropOperation

        /// <summary>
        /// Ensures that the selection type got updated in case of a selection change
        /// </summary>
        private void OnGotFocus()
        {
            // Without a selection, the selection type is left as it is.
            if (this.SelectedContact == null)
                return;

            this.callHandler.CurrentSelectionType = SelectionType.Selected;
            this.OnPropertyChanged(nameof(this.DropIsPossible));
        }

        /// <summary>
        /// Executor of the contextual menu item associated behaviour.
        /// </summary>
        /// <param name="parameter"></param>
        private async void ContextMenuExecuteCommandHandler(object parameter)
        {
            var itemMenu = parameter as TallavelContextMenuItem<ContactViewModel>;

            if (itemMenu == null)
            {
                return;
            }

            logger.Trace("Executing context menu action");
            var contact = itemMenu.ContextItems.Value;

            switch (itemMenu.Action)
            {
                case ContextAction.Call:
                    // Status is checked again at click time because it can change after the menu
                    // was built. EntranceLocked and Offline contacts are not dialled.
                    if (!itemMenu.Item.Status.Equals(ContactStatus.EntranceLocked))
                    {
                        if (!itemMenu.Item.Status.Equals(ContactStatus.Offline))
                        {
                            logger.Debug("Initiating call using context menu");
                            this.callHandler.Dial(itemMenu.Item.SystemId, itemMenu.Item.CallNumber);
                            // The selection is cleared after dialling from the menu. The
                            // double-click path keeps it.
                            this.callHandler.SelectedContact = null;
                            this.dialSelectTimer.Start();
                            this.callHandler.CurrentSelectionType = SelectionType.DirectSelect;
                        }
                    }
                    break;
                case ContextAction.SwitchDoorLight:
                    // Toggle permission is checked again at click time rather than relying on the
                    // check made while building the menu.
                    if (await this.StatePointHandler.CanToggleStatePoint(contact.SystemId, contact.LightAddress).ConfigureAwait(true))
                    {
                        this.StatePointHandler.ToggleStatePoint(contact.SystemId, contact.LightAddress);
                    }
                    break;
                case ContextAction.OpenDoor:
                    if (await this.StatePointHandler.CanToggleStatePoint(contact.SystemId, contact.OpenerAddress).ConfigureAwait(true))
                    {
                        this.StatePointHandler.ToggleStatePoint(contact.SystemId, contact.OpenerAddress);
                    }
                    break;
                case ContextAction.AddToFavorites:
                    // The flag is set and stored through the favorite handler, as the favorite
                    // toggle does.
                    itemMenu.Item.IsFavorite = true;
                    this.favoriteHandler.AddFavorite(itemMenu.Item.Key, FavoriteItemType.Contact);
                    break;
                case ContextAction.RemoveFromFavorites:
                    itemMenu.Item.IsFavorite = false;
                    this.favoriteHandler.RemoveFavorite(itemMenu.Item.Key);
                    break;
            }
        }
    }
}
