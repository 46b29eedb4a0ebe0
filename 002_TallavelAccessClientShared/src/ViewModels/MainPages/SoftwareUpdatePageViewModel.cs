/*
 * Runs the software update page: on opening it starts an update check against the server address
 * given at construction, and the result decides the next step. With no update, the master page
 * controller is told through NoUpdateNeeded. With an update, the page subscribes to the
 * download-failed and shutdown events and shows the update question with both choices enabled.
 * Starting the update disables them and applies it; a failed download re-enables them with an
 * error text, and a shutdown request or a rejection closes the application.
 */
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.ClientShared.Services.ApplicationUpdateService;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Localization;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Utilities;
using Gu.Localization;
using Ninject.Extensions.Logging;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    public class SoftwareUpdatePageViewModel : MainPageViewModel
    {
        private readonly IApplicationUpdateService applicationUpdateService_;
        private readonly DomainLogicHelper domainLogicHelper_;
        private readonly IMasterPageViewController masterPageViewController_;
        private readonly ISettingsHandler settingsHandler_;
        /// <summary>
        /// Fixed at construction and used for every update check this page starts.
        /// </summary>
        private readonly IPAddress serverIpAddress_;
        /// <summary>
        /// Bound state for the two choices and the failure display; all three are reset when an
        /// update starts and set again when a download fails.
        /// </summary>
        private bool isCancelAvailable_;
        private bool isUpdateAvailable_;
        private bool hasDownloadFailed_;

        /// <summary>
        /// The status text to be presented to the user.
        /// </summary>
        private string updateStatusText_;

        public SoftwareUpdatePageViewModel(ILogger loggerParam,
            AppCommons appCommons,
            Dispatcher dispatcherParam,
            DomainLogicHelper domainLogicHelper,
            ISettingsHandler settingsHandler,
            IMasterPageViewController masterPageViewController,
            ICommonsServiceFactory commonsServiceFactory,
            IPAddress serverIpAddress)
            : base(loggerParam, appCommons, dispatcherParam)
        {
            domainLogicHelper_ = domainLogicHelper;
            masterPageViewController_ = masterPageViewController;
            applicationUpdateService_ = commonsServiceFactory.CreateApplicationUpdateService();
            settingsHandler_ = settingsHandler;
            // Neither command has a CanExecute; their availability is carried by IsUpdateAvailable
            // and IsCancelAvailable instead.
            StartUpdateCommand = new SmartRelayCommand(OnStartUpdateCommandExecute);
            RejectUpdateCommand = new SmartRelayCommand(OnRejectUpdateCommandExecute);
            serverIpAddress_ = serverIpAddress;
        }

        public ICommand StartUpdateCommand { get; }

        public ICommand RejectUpdateCommand { get; }

        public static string VersionInfo => "v " + Utils.GetApplicationVersion();

        public override string DisplayName => "SoftwareUpdatePageViewModel";

        public bool IsUpdateAvailable
        {
            get => isUpdateAvailable_;

            set
            {
                isUpdateAvailable_ = value;
                OnPropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        public bool IsCancelAvailable
        {
            get => isCancelAvailable_;

            set
            {
                isCancelAvailable_ = value;
                OnPropertyChanged(nameof(IsCancelAvailable));
            }
        }

        public string UpdateStatusText
        {
            get => updateStatusText_;

            set
            {
                updateStatusText_ = value;
                OnPropertyChanged(nameof(UpdateStatusText));
            }
        }

        public bool HasDownloadFailed
        {
            get => hasDownloadFailed_;
            set
            {
                hasDownloadFailed_ = value;
                OnPropertyChanged(nameof(HasDownloadFailed));
            }
        }

        public override bool IsValid() => true;

        public override void PageOpening()
        {
            base.PageOpening();

            // Subscribed before the check starts, so a check that completes quickly is not missed.
            applicationUpdateService_.UpdateCheckCompleted += ApplicationUpdateService__UpdateCheckCompleted;

            // perform update check
            Task.Factory.StartNew(() => applicationUpdateService_.CheckForUpdate(serverIpAddress_));
        }

        public override void PageClosing()
        {
            base.PageClosing();

            // reset status text for next update check
            UpdateStatusText = Translator<UIStrings>.Translate(nameof(UIStrings.LogonPageUpdateStatusSearching), Translator.CurrentCulture);
            // The download-failed and shutdown handlers are added only when an update is found,
            // but they are removed here in either case.
            applicationUpdateService_.UpdateCheckCompleted -= ApplicationUpdateService__UpdateCheckCompleted;
            applicationUpdateService_.UpdateDownloadFailed -= ApplicationUpdateService_UpdateDownloadFailed;
            applicationUpdateService_.ShutdownRequested -= ApplicationUpdateService_ShutdownRequested;
        }

        /// <summary>
        /// Runs on whichever thread raises the event. The UI changes for the update case go through
        /// the dispatcher, while NoUpdateNeeded is called directly.
        /// </summary>
        private void ApplicationUpdateService__UpdateCheckCompleted(object sender, UpdateCheckCompletedEventArgs e)
        {
            if (e.UpdateAvailable)
            {
                Logger.Info("Update check completed, update is available");
                // Subscribed only in the update case; a repeated positive check would add these
                // handlers again, since each += adds another one.
                applicationUpdateService_.UpdateDownloadFailed += ApplicationUpdateService_UpdateDownloadFailed;
                applicationUpdateService_.ShutdownRequested += ApplicationUpdateService_ShutdownRequested;

                Dispatcher.InvokeAsync(() =>
                {
                    UpdateStatusText = Translator<UIStrings>.Translate(nameof(UIStrings.UpdateQuestion), Translator.CurrentCulture);
                    IsUpdateAvailable = true;
                    IsCancelAvailable = true;
                });
            }
            else
            {
                Logger.Info("Update check completed, application is up to date");
                masterPageViewController_.NoUpdateNeeded();
            }
        }

        /// <summary>
        /// Forwarded straight to the master controller; unlike the failure handler, it does not go
        /// through the dispatcher.
        /// </summary>
        private void ApplicationUpdateService_ShutdownRequested(object sender, EventArgs e)
        {
            Logger.Info("Application shutdown has been requested.");
            masterPageViewController_.ApplicationCloseRequested();
        }

        /// <summary>
        /// Returns the page to the question state with the error text and HasDownloadFailed set, so
        /// the user can retry with StartUpdate or close with Reject.
        /// </summary>
        private void ApplicationUpdateService_UpdateDownloadFailed(object sender, EventArgs e) => Dispatcher.InvokeAsync(() =>
                                                                                                                         {
                                                                                                                             UpdateStatusText = Translator<UIStrings>.Translate(nameof(UIStrings
                                                                                                                                 .LogonPageUpdateStatusDownloadFailed), Translator.CurrentCulture);
                                                                                                                             HasDownloadFailed = true;
                                                                                                                             IsUpdateAvailable = true;
                                                                                                                             IsCancelAvailable = true;
                                                                                                                         });

        private void OnStartUpdateCommandExecute()
        {
            // first disable the buttons
            IsUpdateAvailable = false;
            IsCancelAvailable = false;
            // Clears an earlier download failure, so a retry starts with no error shown.
            HasDownloadFailed = false;

            UpdateStatusText = Translator<UIStrings>.Translate(nameof(UIStrings.LogonPageUpdateStatusDownloading), Translator.CurrentCulture);
            // After this call, the page learns of progress only through its UpdateDownloadFailed
            // and ShutdownRequested handlers.
            applicationUpdateService_.ApplyUpdate();
        }

        private void OnRejectUpdateCommandExecute()
        {
            // disable buttons
            IsUpdateAvailable = false;
            IsCancelAvailable = false;
            // Rejecting an available update closes the application instead of returning to another
            // page.
            masterPageViewController_.ApplicationCloseRequested();
        }
    }
}
