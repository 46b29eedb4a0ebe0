/*
 * Keeps a shortcut bar of at most five recent missed calls and five recent missed voice mails,
 * plus login and call-forwarding state, in step with the session, journal and subscription
 * handlers. The constructor subscribes to their events, and Dispose removes those subscriptions.
 * Journal changes rebuild one category of items on the UI dispatcher. Connecting, or a change to
 * the matching redirection subscription, asks the redirection handler for the current forwarding
 * and updates IsCallForwardingActive and CallForwardingTypeText. Commands pass the selected
 * shortcut or category on to the application state handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    /// <summary>
    /// View model for the <see cref="TallavelConnect.Views.TallavelConnectShortcutBar"/>. 
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class TallavelConnectShortcutBarViewModel : NotificationBase, IDisposable
    {
        /// <summary>
        /// Taken from the running WPF application, so an instance can only be built while
        /// Application.Current exists; every collection change is marshalled to this dispatcher.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private readonly ISessionHandler sessionHandler;
        private readonly ISettingsHandler settingsHandler;
        private readonly IJournalHandler journalHandler;
        private readonly ISubscriptionHandler subscriptionHandler;
        private readonly IRedirectionHandler redirectionHandler;
        private readonly IApplicationStateHandler applicationStateHandler;

        /// <summary>
        /// Gets the shortcut entry items.
        /// </summary>
        public ObservableCollection<Shortcut> ShortcutBarItems { get; } = new ObservableCollection<Shortcut>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TallavelConnectShortcutBarViewModel"/> class.
        /// </summary>
        public TallavelConnectShortcutBarViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler)
        {
            // The factory is checked before use because every handler below comes from it.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.journalHandler = businessHandlerFactory.CreateJournalHandler();
            this.applicationStateHandler = applicationStateHandler ?? throw new ArgumentNullException(nameof(applicationStateHandler));

            // Handlers are attached here and detached in Dispose(true); an instance that is never
            // disposed stays referenced by these handlers and by the static Translator event.
            this.sessionHandler.SessionConnected += this.SessionHandler_SessionConnected;
            this.sessionHandler.SessionDisconnected += this.SessionHandler_SessionDisconnected;

            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            redirectionHandler = businessHandlerFactory.CreateRedirectionHandler();

            this.dispatcher = System.Windows.Application.Current.Dispatcher;

            ShowAllItemsCommand = new RelayCommand(this.OnShowAllItemsCommand);

            ShortcutSelectedCommand = new RelayCommand(this.OnShortcutSelectedCommand);

            AcknowledgeCommand = new RelayCommand(this.OnAcknowledgeCommand);

            this.journalHandler.MissedCallAvailableChanged += this.JournalHandler_MissedCallAvailableChanged;
            this.journalHandler.MissedVoiceMailAvailableChanged += this.JournalHandlerMissedVoiceMailAvailableChanged;

            subscriptionHandler.RedirectionStateChanged += SubscriptionHandler_RedirectionStateChanged;

            Translator.CurrentCultureChanged += Translator_CurrentCultureChanged;
        }

        /// <summary>
        /// Gets show all items command.
        /// </summary>
        public ICommand ShowAllItemsCommand { get; }

        /// <summary>
        /// Gets the shortcut selected command.
        /// </summary>
        public ICommand ShortcutSelectedCommand { get; }

        /// <summary>
        /// Gets the checkbox confirmation command.
        /// </summary>
        public ICommand AcknowledgeCommand { get; }

        private bool isLoggedIn;
        /// <summary>
        /// Gets or sets a value indicating whether the current user is logged in.
        /// </summary>
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                if (isLoggedIn == value)
                {
                    return;
                }
                isLoggedIn = value;
                OnPropertyChanged(nameof(IsLoggedIn));
            }
        }

        /// <summary>
        /// Starts as true, so the bar shows forwarding as active until the first redirection check
        /// sets the real value.
        /// </summary>
        private bool isCallForwardingActive = true;
        /// <summary>
        /// Gets or sets a value indicating whether on call forwarding is active.
        /// </summary>
        public bool IsCallForwardingActive
        {
            get => isCallForwardingActive;
            set
            {
                if (isCallForwardingActive == value)
                {
                    return;
                }

                isCallForwardingActive = value;
                OnPropertyChanged(nameof(IsCallForwardingActive));
                // The text depends on the forwarding state, so bindings on it are refreshed along
                // with the flag.
                OnPropertyChanged(nameof(CallForwardingTypeText));
            }
        }

        /// <summary>
        /// Gets CallForwardingTypeText.
        /// </summary>
        public string CallForwardingTypeText => this.isTimeControlledForwarding ?
            Localization.Translate.Key("ShortcutBarTimedCallForwardingActive") :
                Localization.Translate.Key("ShortcutBarCallForwardingActive");

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path detaches events; there are no unmanaged resources to free on the
        /// finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            this.sessionHandler.SessionConnected -= this.SessionHandler_SessionConnected;
            this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
            this.journalHandler.MissedCallAvailableChanged -= this.JournalHandler_MissedCallAvailableChanged;
            this.journalHandler.MissedVoiceMailAvailableChanged -= this.JournalHandlerMissedVoiceMailAvailableChanged;
            subscriptionHandler.RedirectionStateChanged -= SubscriptionHandler_RedirectionStateChanged;
            Translator.CurrentCultureChanged -= Translator_CurrentCultureChanged;
        }
        #endregion

        private void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            // Repeated connect events while already logged in are ignored, so history, voice mails
            // and redirection are loaded once per login.
            if (this.IsLoggedIn)
            {
                return;
            }

            this.IsLoggedIn = true;

            // Loading the journals is expected to raise the availability events, which then fill
            // the bar in the handlers below.
            this.journalHandler.LoadCallHistory();
            this.journalHandler.LoadVoiceMails();

            this.CheckAndHandleRedirection();
        }

        private void JournalHandler_MissedCallAvailableChanged(object sender, EventArgs e)
        {
            // When raised off the UI thread, the handler re-posts itself asynchronously to the
            // dispatcher with the same arguments and runs again there.
            if (dispatcher.CheckAccess())
            {
                // The matching items are copied into a set first, so the removal does not
                // enumerate the collection it is changing.
                var oldItems = new HashSet<Shortcut>(ShortcutBarItems.Where(sbi => sbi.NotificationType.Equals(ShortcutType.MissedCall)));

                ShortcutBarItems.Remove(x => oldItems.Contains(x));

                // Existing missed-call items are always removed first, so when nothing is
                // available the bar simply ends up without them.
                if (this.journalHandler.MissedCallAvailable == false)
                {
                    return;
                }

                // Keeps unsuccessful incoming calls newer than the last history update, newest
                // first, and takes at most five; with seven such calls only the five latest are
                // added.
                foreach (var entry in this.journalHandler.CurrentCallJournalEntries.OrderByDescending(cje => cje.TimeStamp).Where(cje => cje.IsSuccess == false && cje.IsIncoming && cje.TimeStamp > settingsHandler.UserSettings.LastCallHistoryUpdate).Take(5))
                {
                    ShortcutBarItems.Add(new Shortcut { Date = entry.TimeStamp, Name = entry.DisplayName, NotificationType = ShortcutType.MissedCall, Id = entry.Id });
                }
            }
            else
            {
                dispatcher.BeginInvoke(new EventHandler(this.JournalHandler_MissedCallAvailableChanged), sender, e);
            }
        }

        private void JournalHandlerMissedVoiceMailAvailableChanged(object sender, EventArgs e)
        {
            if (this.dispatcher.CheckAccess())
            {
                // Same rebuild as for missed calls, limited to voice-mail items.
                var oldItems = new HashSet<Shortcut>(ShortcutBarItems.Where(sbi => sbi.NotificationType.Equals(ShortcutType.MissedVoiceMail)));

                ShortcutBarItems.Remove(x => oldItems.Contains(x));

                if (journalHandler.MissedVoiceMailsAvailable == false)
                {
                    return;
                }

                // Unlike calls, voice mails are filtered only by time: newer than
                // LastVoicemailUpdate, newest first, at most five.
                foreach (var entry in journalHandler.CurrentVoiceMailJournalEntries.OrderByDescending(cje => cje.TimeStamp).Where(cje => cje.TimeStamp > settingsHandler.UserSettings.LastVoicemailUpdate).Take(5))
                {
                    ShortcutBarItems.Add(new Shortcut { Date = entry.TimeStamp, Name = entry.DisplayName, NotificationType = ShortcutType.MissedVoiceMail, Id = entry.Id });
                }
            }
            else
            {
                this.dispatcher.BeginInvoke(new EventHandler(this.JournalHandlerMissedVoiceMailAvailableChanged), sender, e);
            }
        }
        private void SubscriptionHandler_RedirectionStateChanged(object sender, SubscriptionChangedEventArgs<bool> e)
        {
            // Reacts only while connected and only for the master session's redirection address,
            // compared without regard to case; other subscriptions are ignored.
            if (!sessionHandler.IsConnected || !e.SubscriptionAddress.Equals(sessionHandler.MasterSession.RedirAddress, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            CheckAndHandleRedirection();
        }

        private bool isTimeControlledForwarding = false;

        /// <summary>
        /// The whole check runs as a dispatcher operation so the property changes below are raised
        /// through the UI dispatcher.
        /// </summary>
        private async void CheckAndHandleRedirection()
        {
            await dispatcher.InvokeAsync(async () =>
            {
                var session = this.sessionHandler.MasterSession;
                var extRedirView = await redirectionHandler.GetRedirection(session.Id, session.RedirAddress).ConfigureAwait(false);
                // No redirection, an empty target or a read-only one all count as forwarding being
                // off.
                if (extRedirView == null || string.IsNullOrEmpty(extRedirView.Value) || extRedirView.IsReadOnly)
                {
                    IsCallForwardingActive = false;
                    return;
                }

                // A positive time marks forwarding as timed. This flag is set before
                // IsCallForwardingActive so the text notification raised by that setter reads the
                // new value.
                isTimeControlledForwarding = extRedirView.Time > 0;
                IsCallForwardingActive = true;
                // Needed when forwarding was already active: the setter returns early without
                // notifying, so a switch between timed and plain forwarding would otherwise not
                // refresh the text.
                OnPropertyChanged(nameof(CallForwardingTypeText));
            });
        }

        private void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
        {
            this.IsLoggedIn = false;

            // Clears synchronously on the dispatcher, so the bar is empty when the handler
            // returns; the next connect rebuilds it.
            dispatcher.Invoke(() => { ShortcutBarItems.Clear(); });
        }

        private void OnShowAllItemsCommand(object parameter)
        {
            // Parameters of any other type are ignored, so the command does nothing unless the
            // view binds a ShortcutType.
            if (parameter is ShortcutType shortcutType)
            {
                applicationStateHandler.ShortcutAllItemsSelected(shortcutType);
            }
        }

        private void OnShortcutSelectedCommand(object parameter)
        {
            // Only a Shortcut parameter is forwarded; anything else is ignored.
            if (parameter is Shortcut shortcutItem)
            {
                applicationStateHandler.ShortcutItemSelected(shortcutItem);
            }
        }

        private void OnAcknowledgeCommand(object parameter)
        {
            AllCheckedShortcuts();
        }

        /// <summary>
        /// Collects the ids of the checked items in ShortcutBarItems order; with no checked items
        /// the result is empty.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Guid> AllCheckedShortcuts()
        {
            var checkedShortcuts = new Collection<Guid>();
            foreach (var item in ShortcutBarItems)
            {
                if (item.IsChecked)
                {
                    checkedShortcuts.Add(item.Id);
                }
            }
            return checkedShortcuts;
        }

        private void Translator_CurrentCultureChanged(object sender, CultureChangedEventArgs e)
        {
            // Raising the notification makes bindings read the property again, which translates
            // the text for the new culture.
            OnPropertyChanged(nameof(CallForwardingTypeText));
        }
    }
}
