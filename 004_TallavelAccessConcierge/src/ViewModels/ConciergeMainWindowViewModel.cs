/*
 * Main window view model of the concierge client, built on the shared ApplicationViewModel. It
 * creates the status and shortcut bars at construction. When the master page controller asks for
 * the content page, it builds that page through IAscViewModelFactory and marks itself and both
 * bars as logged in. It also listens for journal updates and keeps one missed-activity flag per
 * source; together with the login state these flags pick the tray icon, and every change to either
 * raises a property change for ApplicationNotifyIcon.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Ninject.Modules;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.Concierge.ViewModels
{
    public sealed class ConciergeMainWindowViewModel :
        ApplicationViewModel
    {
        /// <summary>
        /// Source of the content page view model created at login.
        /// </summary>
        private readonly IAscViewModelFactory ascViewModelFactory_;

        /// <summary>
        /// Each flag comes from the latest journal update of the call handler or the voice mail
        /// handler; either being true switches the tray icon once logged in.
        /// </summary>
        private bool hasMissedCallsDetailRecords_;
        private bool hasMissedVoiceMailRecords_;

        public ConciergeMainWindowViewModel(ILogger                                    loggerParam,
                                            AppCommons                                 appCommonsParams,
                                            Dispatcher                                 dispatcherParam,
                                            SharedData                                 sharedData,
                                            ISessionContainer                          sessionContainer,
                                            IAscViewModelFactory                       ascViewModelFactory,
                                            IClientSharedViewModelFactory              clientSharedViewModelFactory,
                                            ICommonsControllerFactory                  commonsControllerFactory,
                                            IHandlerFactory                            handlerFactory,
                                            IMessageManager                            messageManager)
            : base(loggerParam,
                   appCommonsParams,
                   dispatcherParam,
                   sharedData,
                   clientSharedViewModelFactory,
                   commonsControllerFactory,
                   sessionContainer,
                   handlerFactory,
                   messageManager)
        {
            ascViewModelFactory_ = ascViewModelFactory;

            StatusBar = clientSharedViewModelFactory.CreateStatusBarViewModel();
            ShortcutBar = clientSharedViewModelFactory.CreateShortcutBarViewModel();

            messageManager.Subscribe<JournalRecordUpdateMessage>(this, OnJournalRecordUpdateMessageReceived);
        }

        /// <summary>
        /// Yields 2 when the application settings set CloseImmediately and 0 otherwise, whatever
        /// the login state; it is announced again on each settings change message.
        /// </summary>
        public int CloseBehavior => IsLoggedIn 
                                        ? SharedData.ApplicationSettings.CloseImmediately
                                            ? 2
                                            : 0
                                        : SharedData.ApplicationSettings.CloseImmediately
                                            ? 2
                                            : 0;

        public override string ApplicationNotifyIcon
        {
            get
            {
                // Before login the plain icon is shown even if missed records were reported.
                if (!IsLoggedIn)
                {
                    return "/Resources/Icons/ConciergeTrayIcon.ico";
                }

                if (hasMissedCallsDetailRecords_ || hasMissedVoiceMailRecords_)
                {
                    return "/Resources/Icons/ConciergeTrayIconMissedActivity.ico";
                }

                return "/Resources/Icons/ConciergeTrayIcon.ico";
            }
        }

        protected override void MasterPageViewController_MasterPageUpdateRequested(object                              sender,
                                                                                   MasterPageUpdateRequestedEventArgs e)
        {
            // The request is handled on the UI dispatcher, and base handling runs after the
            // content page and login flags are set, inside the same queued call.
            Dispatcher.InvokeAsync(() =>
                                   {
                                       if (e.RequestedMasterPage == MasterPage.ContentPage)
                                       {
                                           MainContentViewModel = ascViewModelFactory_.CreateConciergeContentPageView();

                                           StatusBar.IsLoggedIn = true;
                                           ShortcutBar.IsLoggedIn = true;
                                           IsLoggedIn = true;
                                       }

                                       base.MasterPageViewController_MasterPageUpdateRequested(sender,
                                                                                               e);

                                       // The login state may have changed here, and the icon
                                       // depends on it.
                                       OnPropertyChanged(nameof(ApplicationNotifyIcon));
                                   });
        }

        protected override void OnSettingsChangedMessageReceived(SettingsChangedMessage message)
        {
            base.OnSettingsChangedMessageReceived(message);

            // CloseBehavior is derived from the settings, so its change is raised here for
            // bindings.
            OnPropertyChanged(nameof(CloseBehavior));
            OnPropertyChanged(nameof(CloseImmediately));
        }

        private void OnJournalRecordUpdateMessageReceived(JournalRecordUpdateMessage message)
        {
            // Only the reporting source's flag is replaced: a call handler update with three
            // missed records sets the call flag and leaves the voice mail flag as it was, and an
            // empty list clears it. Updates from any other source set no flag but still raise the
            // property change.
            if (message.SourceHandler == JournalSourceHandler.CallHandler)
            {
                hasMissedCallsDetailRecords_ = message.LatestMissedRecords.Any();
            }
            else if (message.SourceHandler == JournalSourceHandler.VoiceMailHandler)
            {
                hasMissedVoiceMailRecords_ = message.LatestMissedRecords.Any();
            }

            OnPropertyChanged(nameof(ApplicationNotifyIcon));
        }
    }
}
