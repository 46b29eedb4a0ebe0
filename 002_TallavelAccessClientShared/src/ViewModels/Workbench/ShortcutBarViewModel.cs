/*
 * Keeps the shortcut bar's missed-call and voice-mail entries and its call-forwarding indicator in
 * step with journal and rerouting messages. Both message handlers run on the dispatcher thread,
 * invoking directly when already there and queuing otherwise, because they change bound UI state.
 * Each journal message replaces all entries of one shortcut type with its latest records.
 * Selecting a shortcut or showing all items switches the work page to the journal through a
 * work-page controller made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Basics.Extensions;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench
{
    public class ShortcutBarViewModel : NotificationLoggingBase, IDisposable
    {
        private readonly Dispatcher dispatcher_;
        private readonly IWorkPageViewController workPageViewController_;

        private bool isLoggedIn_;

        private bool isCallForwardingActive_;

        private bool isTimeControlledForwarding_;

        public ObservableCollection<Shortcut> ShortcutBarItems { get; } = new();

        /// <summary>
        /// Subscriptions are made here, so messages can arrive as soon as the instance exists.
        /// </summary>
        public ShortcutBarViewModel(ILogger logger, Dispatcher dispatcher, ICommonsControllerFactory commonsControllerFactory, IMessageManager messageManager) : base(logger)
        {
            dispatcher_ = dispatcher;

            workPageViewController_ = commonsControllerFactory.CreateWorkPageViewController();

            messageManager.Subscribe<JournalRecordUpdateMessage>(this, OnJournalRecordUpdateMessageReceived);
            messageManager.Subscribe<UserCallReroutingUpdatedMessage>(this, OnUserCallReroutingUpdatedMessageReceived);

            ShortcutSelectedCommand = new SmartRelayCommand<Shortcut>(ExecuteShortcutSelectedCommand);
            ShowAllItemsCommand = new SmartRelayCommand<ShortcutType>(ExecuteShowAllItemsCommand);
        }

        /// <summary>
        /// Replaces the entries of one shortcut type while leaving the other type untouched.
        /// </summary>
        private void OnJournalRecordUpdateMessageReceived(JournalRecordUpdateMessage receivedMessage)
        {
            void UpdateViewModel(JournalRecordUpdateMessage message)
            {
                // VoicePhone records become missed-call shortcuts; a record from any other source
                // is treated as a voice-mail record.
                var shortCutType = message.SourceHandler == JournalSourceHandler.VoicePhone
                    ? ShortcutType.PhoneMissed
                    : ShortcutType.VoiceMailRecord;

                // The matches are copied into a set before removal, so the collection is not
                // changed while it is being enumerated.
                var replacedShortcuts = new HashSet<Shortcut>(ShortcutBarItems.Where(shortcut => shortcut.NotificationType.Equals(shortCutType)));
                ShortcutBarItems.RemoveAll(replacedShortcuts);

                foreach (var notification in message.LatestMissedRecords)
                {
                    var shortcut = new Shortcut
                    {
                        Id = notification.Id,
                        Date = notification.TimeStamp,
                        NotificationType = shortCutType,
                        Name = notification.DisplayName
                    };

                    ShortcutBarItems.Add(shortcut);
                }
            }

            if (dispatcher_.CheckAccess())
            {
                UpdateViewModel(receivedMessage);
            }
            else
            {
                // Queued rather than run inline so the collection is only modified on the UI
                // thread.
                dispatcher_.InvokeAsync(() => UpdateViewModel(receivedMessage));
            }
        }

        /// <summary>
        /// Off the UI thread the method queues itself with the same message and does its work on
        /// that second pass.
        /// </summary>
        private void OnUserCallReroutingUpdatedMessageReceived(UserCallReroutingUpdatedMessage message)
        {
            if (dispatcher_.CheckAccess())
            {
                IsCallForwardingActive = message.IsCallReroutingActive;
                isTimeControlledForwarding_ = message.IsTimeControlled;
                // Raised again because the timed flag is set after IsCallForwardingActive has
                // already announced the text.
                OnPropertyChanged(nameof(CallForwardingTypeText));
            }
            else
            {
                dispatcher_.BeginInvoke(new Action<UserCallReroutingUpdatedMessage>(
                    OnUserCallReroutingUpdatedMessageReceived), message);
            }
        }

        /// <summary>
        /// Logging out clears the forwarding indicator; the hook runs on every assignment, even
        /// with an unchanged value.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return isLoggedIn_; }
            set
            {
                isLoggedIn_ = value;
                OnPropertyChanged(nameof(IsLoggedIn));

                if (!isLoggedIn_)
                {
                    IsCallForwardingActive = false;
                }

                OnIsLoggedInChanged();
            }
        }

        public bool IsCallForwardingActive
        {
            get { return isCallForwardingActive_; }
            set
            {
                isCallForwardingActive_ = value;
                OnPropertyChanged(nameof(IsCallForwardingActive));
                OnPropertyChanged(nameof(CallForwardingTypeText));
            }
        }

        /// <summary>
        /// The text depends on whether the last rerouting message reported time-controlled
        /// forwarding.
        /// </summary>
        public string CallForwardingTypeText => isTimeControlledForwarding_
            ? Localization.Translate.Key("ShortcutBarTimedCallForwardingActive")
            : Localization.Translate.Key("ShortcutBarCallForwardingActive");

        public ICommand ShortcutSelectedCommand { get; }
        public ICommand ShowAllItemsCommand { get; }

        public void Dispose()
        {
        }

        protected virtual void OnIsLoggedInChanged()
        {
        }

        /// <summary>
        /// Maps the shortcut type to a journal item, falling back to the voice-mail item, and opens
        /// the journal on the record with the shortcut's Id.
        /// </summary>
        private void ExecuteShortcutSelectedCommand(Shortcut shortcut)
        {
            JournalWorkPageItem workPageItem = shortcut.NotificationType switch
            {
                ShortcutType.PhoneMissed => JournalWorkPageItem.PhoneMissedCallRecord,
                ShortcutType.VoiceMailRecord => JournalWorkPageItem.VoiceMailRecord,
                _ => JournalWorkPageItem.VoiceMailRecord
            };

            var options =
                JournalWorkPageContentOptions.Create(WorkPageContent.Journal, workPageItem, shortcut.Id);

            workPageViewController_.ChangeWorkPageContent(WorkPageContent.Journal, options);
        }

        /// <summary>
        /// Opens the journal on the voice-mail record item without picking a specific record.
        /// </summary>
        private void ExecuteShowAllItemsCommand(ShortcutType shortcut)
        {
            var options = JournalWorkPageContentOptions.Create(WorkPageContent.Journal,
                JournalWorkPageItem.VoiceMailRecord);

            workPageViewController_.ChangeWorkPageContent(WorkPageContent.Journal, options);
        }
    }
}
