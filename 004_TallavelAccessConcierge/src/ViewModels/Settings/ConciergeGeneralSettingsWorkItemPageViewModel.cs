/*
 * Adds concierge-specific switches to the shared general settings page. Each setter writes into
 * AscSettings, saves the AccessSettings group and raises PropertyChanged. The availability flags
 * come from SessionData: a CTI client cannot forward video, and a session without a concierge
 * camera cannot use the camera options. PageOpening refreshes those flags and switches the camera
 * settings off when no camera is present.
 */
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Concierge.ViewModels.Settings
{
    public sealed class ConciergeGeneralSettingsWorkItemPageViewModel : GeneralSettingsWorkItemPageViewModel
    {
        public ConciergeGeneralSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons, SessionData sessionData, ISettingsHandler settingsHandler,
                                                             IMessageManager messageManager, ICommonsControllerFactory clientSharedControllerFactory)
            : base(logger, dispatcher, appCommons, sessionData, settingsHandler, messageManager, clientSharedControllerFactory)
        {
        }

        #region Public Properties

        public bool DisplayDirectDial
        {
            get => SettingsHandler.AscSettings.DisplayDirectDial;
            set
            {
                SettingsHandler.AscSettings.DisplayDirectDial = value;
                SettingsHandler.Save(AvailableSetting.AccessSettings);
                // Besides saving, this change is broadcast so other parts of the client can show
                // or hide direct dial.
                SendMessage(ChangedSetting.DirectDialVisibility, value);

                OnPropertyChanged(nameof(DisplayDirectDial));
            }
        }

        public bool EnablePortersVideo
        {
            // Reads false on a CTI client whatever value is stored; the setter still stores what
            // it is given.
            get => IsVideoForwardingPossible && SettingsHandler.AscSettings.EnableDoorVideoForwarding;
            set
            {
                SettingsHandler.AscSettings.EnableDoorVideoForwarding = value;
                SettingsHandler.Save(AvailableSetting.AccessSettings);

                OnPropertyChanged(nameof(EnablePortersVideo));
            }
        }

        public bool EnablePortersCamera
        {
            get => SettingsHandler.AscSettings.EnableConciergeCamera;
            set
            {
                SettingsHandler.AscSettings.EnableConciergeCamera = value;
                SettingsHandler.Save(AvailableSetting.AccessSettings);

                OnPropertyChanged(nameof(EnablePortersCamera));
                // CanAutoStartConciergeCamera depends on this flag, so it is notified too.
                OnPropertyChanged(nameof(CanAutoStartConciergeCamera));

                // Turning the camera off also turns auto-start off, which saves a second time.
                // Turning the camera on leaves auto-start as it was.
                if (!value)
                {
                    AutoStartPortersCamera = false;
                }
            }
        }

        public bool AutoStartPortersCamera
        {
            get => SettingsHandler.AscSettings.AutoStartPortersCamera;
            set
            {
                SettingsHandler.AscSettings.AutoStartPortersCamera = value;
                SettingsHandler.Save(AvailableSetting.AccessSettings);

                OnPropertyChanged(nameof(AutoStartPortersCamera));
            }
        }

        public bool IsVideoForwardingPossible
        {
            get => !SessionData.IsCtiClient;
        }

        public bool PortersCameraAvailable
        {
            get => SessionData.HasConciergeCamera;
        }

        public bool CanAutoStartConciergeCamera
        {
            get => SessionData.HasConciergeCamera && EnablePortersCamera;
        }

        public bool ConciergeFunctionsAvailable
        {
            // For example, a CTI client without a concierge camera gets false here, because all
            // three parts are false.
            get => IsVideoForwardingPossible || PortersCameraAvailable || CanAutoStartConciergeCamera;
        }
        #endregion

        /// <inheritdoc />
        public override void PageOpening()
        {
            // The shared page's opening logic runs before the concierge flags are refreshed.
            base.PageOpening();

            OnPropertyChanged(nameof(IsVideoForwardingPossible));
            OnPropertyChanged(nameof(PortersCameraAvailable));
            OnPropertyChanged(nameof(CanAutoStartConciergeCamera));

            // Both settings are written and saved even when they are already false. The
            // EnablePortersCamera setter would clear auto-start again on its own.
            if (!PortersCameraAvailable)
            {
                AutoStartPortersCamera = false;
                EnablePortersCamera    = false;
            }

            // Raised last because it is derived from the flags refreshed and changed above.
            OnPropertyChanged(nameof(ConciergeFunctionsAvailable));
        }
    }
}
