/*
 * Shows the call journal as a list that stays in step with the journal handler while the page is
 * open, and turns the user's selection there into the call handler's selected contact. Opening the
 * page merges the handler's current entries into CallJournalList and then subscribes to its update
 * event. Closing unsubscribes and empties the list. Both the list and its event handler work on
 * the dispatcher thread and re-post themselves when called from another thread. Row double clicks,
 * context menu items and the remove command act on the selected entries through the call and
 * journal handlers, and Export writes any list of entries to a semicolon-separated file.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using SelectionMode = Tallavel.Access.BusinessLogic.CallHandling.SelectionMode;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.Journal.ViewModels {
    /// <summary>The journal call mode view model.</summary>
    public class JournalCallModeViewModel : PageViewModelBase
    {
        /// <summary>The logger.</summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>The application state handler.</summary>
        private readonly IApplicationStateHandler applicationStateHandler;

        /// <summary>The call handler.</summary>
        private readonly ICallHandler callHandler;
        
        /// <summary>The contact handler.</summary>
        private readonly IContactHandler contactHandler;
        
        /// <summary>The history handler.</summary>
        private readonly IJournalHandler journalHandler;

        /// <summary>The settings handler.</summary>
        private readonly ISettingsHandler settingsHandler;

        /// <summary>The is displayed.</summary>
        private Boolean isDisplayed;

        /// <summary>The selected history entry.</summary>
        private CallJournalEntryViewModel selectedCallJournalEntry;

        /// <summary>The selected call journal entry list.</summary>
        private IList selectedCallJournalEntryList;

        /// <summary>The context menu enabled.</summary>
        private bool shouldShowContextMenu = true;

        /// <summary>Initializes a new instance of the <see cref="JournalCallModeViewModel"/> class.</summary>
        /// <param name="businessHandlerFactory">The business handler factory.</param>
        /// <param name="applicationStateHandler">The application state handler.</param>
        public JournalCallModeViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler)
        {
            // The factory is checked before any handler is created from it; the state handler is
            // checked later, after the contact, journal and call handlers already exist.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }

            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.journalHandler = businessHandlerFactory.CreateJournalHandler();

            this.callHandler = businessHandlerFactory.CreateCallHandler();
            this.applicationStateHandler = applicationStateHandler ?? throw new ArgumentNullException("applicationStateHandler");
            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();

            // Removing the handler before adding it keeps the subscription single. Dispose removes
            // it again.
            this.applicationStateHandler.ShortcutItemSelectedEvent -= this.ShortcutItemSelectedEventHandler;
            this.applicationStateHandler.ShortcutItemSelectedEvent += this.ShortcutItemSelectedEventHandler;

            this.ContextActionsOpeningCommand = new RelayCommand(this.OnContextActionsOpeningCommand);
            this.RowDoubleClickCommand = new RelayCommand(param => this.OnRowDoubleClicked());
            this.RemoveCommand = new RelayCommand(this.OnRemoveCommand, this.CanRemove);
        }

        /// <summary>Gets or sets the selected history entry.</summary>
        public CallJournalEntryViewModel SelectedCallJournalEntry
        {
            get
            {
                return this.selectedCallJournalEntry;
            }

            set
            {
                // Comparison uses object.Equals, so an equal entry, or null over null, raises no
                // notifications and does not touch the call handler.
                if (object.Equals(this.selectedCallJournalEntry, value))
                {
                    return;
                }

                this.selectedCallJournalEntry = value;
                // The ContextMenuEnabled notification is raised although its value does not change
                // here, so bindings read the flag again for the new row. The call handler is
                // updated before SelectedCallJournalEntry is announced, so listeners of that
                // notification already see the matching contact.
                this.OnPropertyChanged("ContextMenuEnabled");
                this.OnSelectedCallJournalEntryChanged();
                this.OnPropertyChanged("SelectedCallJournalEntry");
            }
        }

        /// <summary>Gets or sets the selected call journal entry list.</summary>
        public IList SelectedCallJournalEntryList {
            get {
                return this.selectedCallJournalEntryList;
            }

            set {
                // Only a change of list reference notifies; items added to or removed from the
                // same list raise nothing here.
                if (Equals(this.selectedCallJournalEntryList, value)) {
                    return;
                }

                this.selectedCallJournalEntryList = value;
                this.OnPropertyChanged("SelectedCallJournalEntryList");
            }
        }

        /// <summary>Gets or sets a value indicating wether the Context Menu is enabled or not.</summary>
        /// <value>The context menu enabled.</value>
        public virtual bool ContextMenuEnabled
        {
            get
            {
                return this.shouldShowContextMenu;
            }

            set
            {
                // Setting the current value raises no notification. OnContextActionsOpeningCommand
                // and ContextMenuExecuteCommandHandler both return early while this is false.
                if (this.shouldShowContextMenu != value)
                {
                    this.shouldShowContextMenu = value;
                    this.OnPropertyChanged("ContextMenuEnabled");
                }
            }
        }

        /// <summary>The call journal list.</summary>
        public ObservableCollection<CallJournalEntryViewModel> CallJournalList { get; } = new ObservableCollection<CallJournalEntryViewModel>();

        /// <summary>Gets the display name.</summary>
        public override string DisplayName
        {
            get
            {
                return nameof(JournalCallModeViewModel);
            }
        }

        /// <summary>Gets the row double click command.</summary>
        public ICommand RowDoubleClickCommand { get; }

        /// <summary>Gets the context menu opening command.</summary>
        public ICommand ContextActionsOpeningCommand { get; }

        /// <summary>Gets the remove command.</summary>
        public ICommand RemoveCommand { get; }

        /// <summary>The context actions.</summary>
        public ObservableCollection<TallavelContextMenuItem<CallJournalEntryViewModel>> ContextActions {
            get;
        } = new ObservableCollection<TallavelContextMenuItem<CallJournalEntryViewModel>>();

        /// <summary>The export.</summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="listToExport">The list to export.</param>
        public static void Export(string filePath, IList listToExport)
        {
            // A null list is logged and no file is created; a list holding no entries still
            // produces a file with only the header line.
            if (listToExport == null)
            {
                logger.Error("Parameter '{0}' was null.", "listToExport");
                return;
            }

            try
            {
                // FileMode.Create overwrites an existing file at this path. The StreamWriter uses
                // UTF-16 little-endian text.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                using (StreamWriter writer = new StreamWriter(fs, Encoding.Unicode))
                {
                    StringBuilder head = new StringBuilder("IsIncoming;IsSuccess;Type;DisplayName;CallNumber;TimeStap;");
                    writer.WriteLine(head);

                    foreach (var objCallEntry in listToExport)
                    {
                        // Items that are not CallJournalEntryViewModel instances are skipped
                        // without a row.
                        if (objCallEntry is CallJournalEntryViewModel callEntry)
                        {
                            // Each row has six fields, each followed by a semicolon, in header
                            // order. For example, an incoming successful call gives "True;True;",
                            // then the contact type, display name, call number and timestamp, each
                            // followed by ";". Field values are written as they are, with no
                            // quoting.
                            StringBuilder text = new StringBuilder(callEntry.IsIncoming.ToString());
                            text.Append(";");
                            text.Append(callEntry.IsSuccess.ToString());
                            text.Append(";");
                            text.Append(callEntry.ContactType);
                            text.Append(";");
                            text.Append(callEntry.DisplayName);
                            text.Append(";");
                            text.Append(callEntry.CallNumber);
                            text.Append(";");
                            text.Append(callEntry.TimeStamp);
                            text.Append(";");
                            writer.WriteLine(text);
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                // Only security and IO exceptions are caught and logged; any other exception from
                // the stream or writer reaches the caller.
                logger.Error("SecurityException, User does not have the needed permission.");
            }
            catch (IOException exc)
            {
                logger.Error("IOException occured: {0}.", exc.Message);
            }
        }

        /// <summary>Determines whether valid.</summary>
        /// <returns>The is valid.</returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Is raised when this page is being opened
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            // The list is synchronised and the update event subscribed before isDisplayed is set,
            // so updates that arrive while the page is shown also clear the missed-call flag.
            this.InitCallJournalListHandling();
            this.isDisplayed = true;

            // Opening the page counts as viewing the history: the time is stored in the user
            // settings, which are saved at once, and the missed-call indicator is cleared.
            this.settingsHandler.UserSettings.LastCallHistoryUpdate = DateTime.Now;
            this.settingsHandler.Save(AvailableSetting.User);

            this.journalHandler.MissedCallAvailable = false;
        }

        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();

            // The list is emptied here, so the next PageWillBeOpened rebuilds it from the
            // handler's current entries.
            this.ReleaseCallJournalListHandling();
            this.isDisplayed = false;
        }

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the shortcut subscription from the constructor is removed here; the journal
                // update subscription is handled by PageWillBeClosed.
                this.applicationStateHandler.ShortcutItemSelectedEvent -= this.ShortcutItemSelectedEventHandler;
            }

            base.Dispose(disposing);
        }

        /// <summary>Handles the on selected history entry changed event.</summary>
        private void OnSelectedCallJournalEntryChanged()
        {
            // Clearing the selection returns here, so the call handler keeps whatever contact it
            // had.
            if (this.SelectedCallJournalEntry == null)
            {
                return;
            }

            // A contact matches when its SystemId is equal and its call number matches regardless
            // of case, so "abc" and "ABC" are treated as the same number.
            ContactViewModel contact = this.contactHandler.CurrentContacts.FirstOrDefault(
                x => x.SystemId.Equals(this.SelectedCallJournalEntry.SystemId)
                     && x.CallNumber.Equals(this.SelectedCallJournalEntry.CallNumber, StringComparison.OrdinalIgnoreCase));

            if (contact != null)
            {
                // With a match, the selection type is set before the contact is assigned. Without
                // one, the contact is cleared first and the type then reset to None.
                this.callHandler.CurrentSelectionType = SelectionType.ChangeSelection;
                this.callHandler.SelectedContact = contact;
            }
            else
            {
                this.callHandler.SelectedContact = null;
                this.callHandler.CurrentSelectionType = SelectionType.None;
            }
        }

        /// <summary>The on remove command.</summary>
        /// <param name="parameter">The parameter.</param>
        private void OnRemoveCommand(object parameter)
        {
            Collection<BaseJournalEntry> objsToDelete = new Collection<BaseJournalEntry>();

            // A non-null multi-selection list takes precedence, and then the single selection is
            // ignored. The foreach casts each item, so an item of any other type throws
            // InvalidCastException.
            if (this.SelectedCallJournalEntryList != null) {
                foreach (CallJournalEntryViewModel item in this.SelectedCallJournalEntryList) {
                    objsToDelete.Add(item);
                }
            } else if (this.SelectedCallJournalEntry != null) {
                objsToDelete.Add(this.SelectedCallJournalEntry);
            }

            if (objsToDelete.Any()) {
                // Entries are only asked to be deleted here; CallJournalList changes when the
                // journal handler reports the deletion through CallJournalEntriesUpdated.
                this.journalHandler.DeleteJournalEntry(objsToDelete.ToArray());
            } else {
                logger.Warn("No call items selected, unable to delete anything.");
            }
        }

        /// <summary>The init call journal list handling.</summary>
        private void InitCallJournalListHandling()
        {
            // release eventhandler
            this.journalHandler.CallJournalEntriesUpdated -= this.JournalHandler_CallJournalEntriesUpdated;

            // Entries are matched on Key, ignoring case. All three sets are materialised with
            // ToArray before CallJournalList is changed, because changing an ObservableCollection
            // while it is being enumerated throws.
            var callsToAdd = this.journalHandler.CurrentCallJournalEntries.Where(
                    c => 
                        !this.CallJournalList.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();

            var callsToRemove = this.CallJournalList.Where(
                    c => 
                        !this.journalHandler.CurrentCallJournalEntries.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();

            // Entries count as updated when their key exists on both sides but the
            // IsUnacknowledged values differ.
            var callsToUpdate = this.CallJournalList.Where(
                    c =>
                        this.journalHandler.CurrentCallJournalEntries.Any(
                            d =>
                                c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && !c.IsUnacknowledged.Equals(d.IsUnacknowledged))).ToArray();


            foreach (var callEntryViewModel in callsToAdd)
            {
                this.AddCallJournalEntryViewModel(callEntryViewModel);
            }

            foreach (var callEntryViewModel in callsToRemove)
            {
                this.CallJournalList.Remove(callEntryViewModel);
            }

            foreach (var callEntryViewModel in callsToUpdate)
            {
                var index = this.CallJournalList.IndexOf(callEntryViewModel);
                if (index >= 0)
                {
                    this.CallJournalList[index].IsUnacknowledged = callEntryViewModel.IsUnacknowledged;
                }
            }

            // Subscribing only after the merge means updates raised during the merge are not
            // applied to a half-built list.
            this.journalHandler.CallJournalEntriesUpdated += this.JournalHandler_CallJournalEntriesUpdated;
        }

        /// <summary>The release call journal list handling.</summary>
        private void ReleaseCallJournalListHandling()
        {
            // CallJournalList must be changed on the dispatcher thread. From any other thread the
            // method queues itself asynchronously, so the list may still hold items for a short
            // time after this call returns.
            if (this.Dispatcher.CheckAccess())
            {
                this.journalHandler.CallJournalEntriesUpdated -= this.JournalHandler_CallJournalEntriesUpdated;

                this.CallJournalList.Clear();
            }
            else
            {
                // dispatch if needed.
                this.Dispatcher.BeginInvoke(new Action(this.ReleaseCallJournalListHandling));
            }
        }

        /// <summary>The add call journal entry view model.</summary>
        /// <param name="callJournalEntry">The call journal entry.</param>
        private void AddCallJournalEntryViewModel(CallJournalEntryViewModel callJournalEntry)
        {
            // Keeps an entry from appearing twice when it is both in the initial merge and in a
            // later update event, or is reported as added more than once.
            if (this.CallJournalList.Contains(callJournalEntry))
            {
                // some kind of a bugfix.
                return;
            }

            this.CallJournalList.Add(callJournalEntry);
        }

        /// <summary>The journal handler_ call journal entries updated.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void JournalHandler_CallJournalEntriesUpdated(
            object sender,
            ListUpdatedEventArgs<CallJournalEntryViewModel> e)
        {
            // From a worker thread, the same handler is queued on the dispatcher with the original
            // sender and arguments, and the update runs there asynchronously.
            if (this.Dispatcher.CheckAccess())
            {
                logger.Debug("CallJournalList update received.");
                logger.Trace("Adding '{0}' CallJournalEntryViewModels", e.AddedItems.Count);
                // add items
                foreach (CallJournalEntryViewModel callJournalEntryViewModel in e.AddedItems)
                {
                    this.AddCallJournalEntryViewModel(callJournalEntryViewModel);
                }

                logger.Trace("Removing '{0}' CallJournalEntryViewModels", e.DeletedItems.Count);
                // remove items.
                foreach (CallJournalEntryViewModel callJournalEntryViewModel in e.DeletedItems)
                {
                    this.CallJournalList.Remove(callJournalEntryViewModel);
                }

                // update items
                foreach (var callEntryViewModel in e.UpdatedItems)
                {
                    // IndexOf finds entries by equality. Updated entries that are not in the list
                    // are ignored.
                    var index = this.CallJournalList.IndexOf(callEntryViewModel);
                    if (index >= 0)
                    {
                        this.CallJournalList[index].IsUnacknowledged = callEntryViewModel.IsUnacknowledged;
                    }
                }

                // An empty list clears the call handler's contact directly. Otherwise, a selection
                // that has left the list is set to null; because the setter returns early for
                // null, the call handler's contact then stays as it was.
                if (!this.CallJournalList.Any())
                {
                    this.callHandler.SelectedContact = null;
                    this.callHandler.CurrentSelectionType = SelectionType.None;
                }
                else if (!this.CallJournalList.Contains(this.SelectedCallJournalEntry))
                {
                    this.SelectedCallJournalEntry = null;
                }

                // mark missed calls as read
                if (this.isDisplayed)
                {
                    this.journalHandler.MissedCallAvailable = false;
                }
            }
            else
            {
                // dispatch if needed.
                this.Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<CallJournalEntryViewModel>>(this.JournalHandler_CallJournalEntriesUpdated), sender, e);
            }
        }

        /// <summary>The on row double clicked.</summary>
        private void OnRowDoubleClicked()
        {
            if (this.SelectedCallJournalEntry == null)
            {
                return;
            }

            // A double click dials only when the call handler is in call mode and reports that it
            // can call; otherwise it does nothing.
            if (this.callHandler.CurrentMode == SelectionMode.CallMode && this.callHandler.CanCall())
            {
                this.callHandler.Dial(this.SelectedCallJournalEntry.SystemId, this.SelectedCallJournalEntry.CallNumber);
            }
        }

        /// <summary>The shortcut item selected event handler.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ShortcutItemSelectedEventHandler(object sender, TShortcutItemSelectedEventArgs e)
        {
            // Only missed-call shortcuts change the selection. An id with no matching entry, or an
            // empty list while the page is closed, sets the selection to null.
            if (e.ShortcutItem.NotificationType == ShortcutType.Missed && this.CallJournalList != null)
            {
                var selectedEntry =
                    this.CallJournalList.FirstOrDefault(cl => cl.Id.Equals(e.ShortcutItem.Id));

                this.SelectedCallJournalEntry = selectedEntry;
            }
        }

        /// <summary>The can remove.</summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The can remove.</returns>
        private bool CanRemove(object parameter)
        {
            bool canRemove = false;
            // Any non-null multi-selection list enables removal, even an empty one;
            // OnRemoveCommand then finds nothing and only logs a warning.
            if (this.SelectedCallJournalEntryList != null)
            {
                canRemove = true;
            }
            else if (this.SelectedCallJournalEntry != null)
            {
                canRemove = true;
            }

            return canRemove;
        }

        /// <summary>The on context menu opening command.</summary>
        /// <param name="parameter">The parameter.</param>
        private void OnContextActionsOpeningCommand(object parameter)
        {
            if (!this.ContextMenuEnabled)
            {
                return;
            }

            // The previous items are cleared before the parameter is checked, so a row of any
            // other type opens an empty menu.
            this.ContextActions.Clear();

            if (!(parameter is CallJournalEntryViewModel item))
            {
                return;
            }

            string msgStr;

            // One command instance serves both menu items; ContextMenuExecuteCommandHandler tells
            // them apart by the ContextAction key of the item passed to it.
            RelayCommand command = new RelayCommand(this.ContextMenuExecuteCommandHandler);

            // The Call item is offered only if calling is possible when the menu opens; Delete is
            // always offered.
            if (this.callHandler.CanCall())
            {
                msgStr = Translator<UIStrings>.Translate("Call", Translator.CurrentCulture);
                this.ContextActions.Add(new TallavelContextMenuItem<CallJournalEntryViewModel>(ContextAction.Call, msgStr, command, item));
            }

            msgStr = Translator<UIStrings>.Translate("DeleteMessage", Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<CallJournalEntryViewModel>(ContextAction.DeleteJournalEntry, msgStr, command, item));
        }

        /// <summary>The context menu execute command handler.</summary>
        /// <param name="parameter">The parameter.</param>
        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            // The enabled flag is checked again here because it can change between opening the
            // menu and choosing an item.
            if (!this.ContextMenuEnabled || !(parameter is TallavelContextMenuItem<CallJournalEntryViewModel> item)) {
                return;
            }

            if (item.ContextItems.Key == ContextAction.Call) {
                // CanCall is checked again at execution, since the call state may have changed
                // after the menu was built.
                if (!this.callHandler.CanCall())
                {
                    return;
                }

                this.callHandler.Dial(item.Item.SystemId, item.Item.CallNumber);
            } else if (item.ContextItems.Key.Equals(ContextAction.DeleteJournalEntry)) {
                // Only the entry on which the menu was opened is deleted, regardless of any
                // multi-selection.
                this.journalHandler.DeleteJournalEntry(item.Item);
            }
        }
    }
}
