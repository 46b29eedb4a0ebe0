/*
 * Backs an alarm bar. Alarms from the messaging handler and an update notice from the update
 * handler are added to AlarmCollection on the UI dispatcher captured in the constructor, and
 * handlers raised on another thread repost themselves there. The constructor subscribes to both
 * handler events and then starts an update check for the master account. AlarmCallCommand hangs up
 * incoming or confirmed calls and dials the given number. AlarmRemoveCommand starts the update
 * once, then ends all calls and live streams, and the application shuts down when the update
 * handler asks for it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.MessagingHandling;
using Tallavel.Access.BusinessLogic.MessagingHandling.Entities;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.UpdateHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    public class TallavelConnectAlarmBarViewModel : NotificationBase
    {
        #region Fields

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly ISystemSoundHandler systemSoundHandler;
        private readonly IMessagingHandler messagingHandler;
        private readonly ICallHandler callHandler;
        private readonly IUpdateHandler updateHandler;
        private readonly IVideoStreamHandler videoStreamHandler;
        /// <summary>
        /// Handlers use CheckAccess against this dispatcher to decide whether to run directly or to
        /// repost themselves.
        /// </summary>
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Set to false by the first StartUpdate and never set back here, so the update can be
        /// started only once; it also drives the CanExecute of AlarmRemoveCommand.
        /// </summary>
        private bool canExecuteUpdate = true;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Changed only on the dispatcher thread, through the event handlers below.
        /// </summary>
        public ObservableCollection<AlarmViewModel> AlarmCollection { get; } = new ObservableCollection<AlarmViewModel>();

        public ObservableCollection<ContextMenuItemContent> ContextActions { get; } = new ObservableCollection<ContextMenuItemContent>();

        public ICommand AlarmCallCommand { get; }

        public ICommand AlarmRemoveCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        private bool isExtended = true;

        #endregion Properties

        public bool IsExtended
        {
            get { return this.isExtended; }
            set
            {
                if (this.isExtended == value)
                {
                    return;
                }

                this.isExtended = value;
                this.OnPropertyChanged(nameof(this.IsExtended));
            }
        }

        #region Constructor

        /// <summary>
        /// Both arguments are required; either one being null throws ArgumentNullException. The
        /// events are subscribed before ExecuteUpdateCheck, so an UpdateCheckFinished raised during
        /// the check is still handled. Application.Current must exist here because the dispatcher
        /// is read from it.
        /// </summary>
        public TallavelConnectAlarmBarViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons commons)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }

            if (commons == null)
            {
                throw new ArgumentNullException("commons");
            }

            this.systemSoundHandler = businessHandlerFactory.CreateSystemSoundHandler();
            this.messagingHandler = businessHandlerFactory.CreateMessagingHandler();
            this.callHandler = businessHandlerFactory.CreateCallHandler();
            this.updateHandler = businessHandlerFactory.CreateUpdateHandler();
            this.videoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();
            this.dispatcher = Application.Current.Dispatcher;

            this.AlarmCallCommand = new RelayCommand(CallAlarm);
            // Despite its name, this command starts the update (StartUpdate).
            this.AlarmRemoveCommand = new RelayCommand(StartUpdate, x => this.canExecuteUpdate);
            // CanExecute always returns true, so this command is always enabled.
            this.ContextActionsOpeningCommand = new RelayCommand(this.ExecuteContextActionsOpeningCommand, param => CanExecuteContextActionsOpeningCommand());

            this.messagingHandler.AlarmReceived += this.MessagingHandler_AlarmReceived;
            this.updateHandler.UpdateCheckFinished += this.UpdateHandler_UpdateCheckFinished;

            this.ExecuteUpdateCheck(commons, businessHandlerFactory.CreateSettingsHandler());
        }

        #endregion Constructor

        /// <summary>
        /// Only stops listening for alarms; the UpdateCheckFinished subscription stays.
        /// </summary>
        public void Reset()
        {
            this.messagingHandler.AlarmReceived -= this.MessagingHandler_AlarmReceived;
        }

        #region Message Handlers

        protected virtual void UpdateHandler_UpdateCheckFinished(object sender, EventArgs<bool> e)
        {
            // A null argument or a false value means no update, so no alarm is added.
            if (e == null || !e.Value)
            {
                // No update available, do nothing.
                return;
            }

            if (this.dispatcher.CheckAccess())
            {
                logger.Info("Update v'{0}' found on server.", this.updateHandler.AvailableVersion);

                // Header and content are translated from UIStrings in the current culture, and the
                // available version is passed as the format argument of the content.
                var updateAlarm = new AlarmViewModel("Updater", AlarmType.Update)
                {
                    Header = Translator<UIStrings>.Translate("LoginUpdateCheckHeader", Translator.CurrentCulture),
                    Content = string.Format(Translator.CurrentCulture, Translator<UIStrings>.Translate("LoginUpdateCheckContent", Translator.CurrentCulture), this.updateHandler.AvailableVersion),
                    IsIncoming = true,
                };
                this.AlarmCollection.Add(updateAlarm);
                return;
            }

            // Off the UI thread, the handler queues itself with the same arguments; the queued
            // call then passes CheckAccess and takes the branch above. BeginInvoke is
            // asynchronous, so the alarm appears after this method returns.
            this.dispatcher.BeginInvoke(new Action<object, EventArgs<bool>>(this.UpdateHandler_UpdateCheckFinished), sender, e);
        }

        private static bool CanExecuteContextActionsOpeningCommand()
        {
            return true;
        }

        private static bool CanExecuteContextActionCommand()
        {
            return true;
        }

        private void MessagingHandler_AlarmReceived(object sender, EventArgs<AlarmViewModel> e)
        {
            if (this.dispatcher.CheckAccess())
            {
                // An alarm whose Id is already present is dropped, so repeated delivery neither
                // adds a duplicate nor replays the jingle.
                if (this.AlarmCollection.Any(al => al.Id.Equals(e.Value.Id)))
                {
                    return;
                }

                this.AlarmCollection.Add(e.Value);
                this.systemSoundHandler.PlayAlarmJingle();
                return;
            }

            // Same asynchronous repost as the update handler, so the dedup check and the Add both
            // run on the UI thread.
            this.dispatcher.BeginInvoke(new Action<object, EventArgs<AlarmViewModel>>(this.MessagingHandler_AlarmReceived), sender, e);
        }

        #endregion Message Handlers

        #region Button CallBacks

        private void CallAlarm(object obj)
        {
            // The parameter becomes the dial string through ToString; a null parameter or an empty
            // string logs a warning and dials nothing.
            var numberToDial = obj?.ToString();

            if (string.IsNullOrEmpty(numberToDial))
            {
                logger.Warn("Unable to dial emergency number, number to dial was null");
                return;
            }

            // ToArray snapshots the matching calls before any HangupCall runs. Each hang-up is
            // followed by a 50 ms sleep on the calling thread, so two such calls delay the dial by
            // about 100 ms.
            foreach (var call in this.callHandler.CallList.Where(cvm => cvm.CallState == AccessCallState.Incoming || cvm.CallState == AccessCallState.Confirmed).ToArray())
            {
                // Hung up all calls (actually there must not be any call in connected state but just to be sure)
                this.callHandler.HangupCall(call);

                // We gotta wait here a bit to let the call properly end
                Thread.Sleep(50);
            }

            this.callHandler.Dial(0, numberToDial);
        }

        private void StartUpdate(object obj)
        {
            // The flag is cleared before any work, so a second invocation returns here and the
            // command's CanExecute reports false from then on.
            if (!this.canExecuteUpdate)
            {
                return;
            }

            this.canExecuteUpdate = false;

            // Start downloading the update.
            logger.Info("Downloading update from server...");

            // Removing before adding leaves exactly one subscription, even if this point is
            // reached more than once.
            this.updateHandler.ShutdownRequested -= this.UpdateHandlerShutdownRequested;
            this.updateHandler.ShutdownRequested += this.UpdateHandlerShutdownRequested;

            this.updateHandler.ApplyUpdate();
            // CurrentDispatcher belongs to the calling thread, not to the captured UI dispatcher.
            // Invoke runs the block synchronously after ApplyUpdate returns: calls are hung up
            // from a snapshot, then all live streams are stopped.
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                logger.Debug("Ending all calls.");
                foreach (var callViewModel in this.callHandler.CallList.ToArray())
                {
                    this.callHandler.HangupCall(callViewModel);
                }

                logger.Info("Cancelling all video streams.");
                this.videoStreamHandler.StopAndCancelAllLiveStreams();
            });
        }

        private void ExecuteUpdateCheck(AppCommons commons, ISettingsHandler settingsHandler)
        {
            // The SkipUpdateCheck command line option turns the check off entirely, so no update
            // alarm can appear.
            if (CommandLineOptions.Instance.SkipUpdateCheck)
            {
                logger.Info("Update check disabled, skipping execution.");
                return;
            }

            // The first account flagged Master supplies the server; without one, no check is made.
            var masterAccount = settingsHandler.ApplicationSettings.Accounts.FirstOrDefault(x => x.Master);

            if (masterAccount == null)
            {
                logger.Warn("No master account found, skipping update check.");
                return;
            }

            var availableNetworkCards = SystemDataProvider.ListActiveNetworkCards();
            // The master account's NetworkCard is compared with the active cards' Ids, ignoring
            // case. If none matches, the check still runs with the empty ipAddress.
            var selectedNetworkCard = availableNetworkCards.FirstOrDefault(nc => nc.Id.Equals(masterAccount.NetworkCard, StringComparison.OrdinalIgnoreCase));

            var ipAddress = string.Empty;
            if (selectedNetworkCard != null)
            {
                ipAddress = selectedNetworkCard.IpAddress;
            }

            // The result is not returned here; it arrives through UpdateCheckFinished, which is
            // handled above.
            this.updateHandler.CheckForUpdate(commons.ApplicationType, masterAccount.Server, ipAddress);
        }

        private void UpdateHandlerShutdownRequested(object sender, EventArgs e)
        {
            // Let the application die
            logger.Info("IUpdateHandler request shutdown of application.");
            // Ends the whole application at the update handler's request.
            Application.Current.Shutdown();
        }

        private void ExecuteContextActionsOpeningCommand(object parameter)
        {

        }

        #endregion Button CallBacks
    }
}
