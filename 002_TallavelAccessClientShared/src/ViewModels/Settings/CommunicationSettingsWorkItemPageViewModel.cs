/*
 * Backs the communication settings page: telephony and voice mail audio devices, telephony audio
 * processing toggles and volumes. PageOpening fills the device lists from the audio device
 * provider and sets the current selections from the settings handler. Only after that does it
 * clear isPageClosing_, which lets the device setters act. Most setters write into the telephony
 * or audio settings and save that group at once. Device changes also update the session data and
 * the call handler, and PageClosing blocks further device changes.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
    public sealed class CommunicationSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        private readonly AudioDeviceProvider audioDeviceProvider_;
        private readonly ISettingsHandler settingsHandler_;
        private readonly ICallHandler callHandler_;
        private readonly AppCommons appCommons_;
        private readonly SessionData sessionData_;

        public CommunicationSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons, SessionData sessionData, 
            AudioDeviceProvider audioDeviceProvider, ISettingsHandler settingsHandler, ISessionContainer sessionContainer) : base(logger, dispatcher)
        {
            appCommons_ = appCommons;
            sessionData_ = sessionData;
            audioDeviceProvider_ = audioDeviceProvider;
            settingsHandler_ = settingsHandler;
            callHandler_ = sessionContainer.GetCallHandler();
        }

        public ObservableCollection<AudioDevice> CommunicationRenderDevices { get; } = new ObservableCollection<AudioDevice>();

        public ObservableCollection<AudioDevice> CommunicationCaptureDevices { get; } = new ObservableCollection<AudioDevice>();

        public ObservableCollection<AudioDevice> VoiceMailRenderDevices { get; } = new ObservableCollection<AudioDevice>();

        private AudioDevice selectedCommunicationRenderDevice_;
        private AudioDevice selectedCommunicationCaptureDevice_;
        private AudioDevice selectedVoiceBoxRenderDevice_;
        /// <summary>
        /// Starts as true, so device setters ignore every write until PageOpening has filled the
        /// lists.
        /// </summary>
        private bool isPageClosing_ = true;

        #region Properties

        public override string DisplayName => "CommunicationSettingsWorkItemPageViewModel";

        public AudioDevice SelectedCommunicationRenderDevice
        {
            get => selectedCommunicationRenderDevice_;
            set
            {
                // A write that arrives while the flag is set returns here before anything is
                // changed or saved. Such writes include ones a bound selector may send while its
                // list is cleared and refilled.
                if (isPageClosing_)
                {
                    return;
                }
                // The device goes into the telephony settings and its Index into the session data.
                // The change is saved, and only then is the call handler given the same index, so
                // both hold the device just chosen.
                settingsHandler_.TelephonySettings.RenderDevice = value;
                selectedCommunicationRenderDevice_ = value;
                sessionData_.CommunicationRenderDeviceIndex = value.Index;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
                callHandler_.UpdateCommunicationDevice(CommunicationDeviceToUpdate.Render, value.Index);
            }
        }

        public AudioDevice SelectedCommunicationCaptureDevice
        {
            get => selectedCommunicationCaptureDevice_;
            set
            {
                if (isPageClosing_)
                {
                    return;
                }
                // Same sequence as the render device, for the capture side.
                settingsHandler_.TelephonySettings.CaptureDevice = value;
                selectedCommunicationCaptureDevice_ = value;
                sessionData_.CommunicationCaptureDeviceIndex = value.Index;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
                callHandler_.UpdateCommunicationDevice(CommunicationDeviceToUpdate.Capture, value.Index);
            }
        }

        public AudioDevice SelectedVoiceMailRenderDevice
        {
            get => selectedVoiceBoxRenderDevice_;
            set
            {
                if (isPageClosing_)
                {
                    return;
                }
                // Goes to the audio settings and is saved under the Audio group. Unlike the
                // communication devices, it sets no session index and does not notify the call
                // handler.
                settingsHandler_.AudioSettings.VoiceMailRenderDevice = value;
                selectedVoiceBoxRenderDevice_ = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Audio);
            }
        }

        /// <summary>
        /// True only when telephony devices are enabled and the provider reports communication
        /// devices. The EnableTelephonyDevices setter raises a change for this value because it
        /// depends on that flag.
        /// </summary>
        public bool EnableCommunicationDeviceSelection =>
            settingsHandler_.TelephonySettings.EnableTelephonyDevices && audioDeviceProvider_.CheckCommunicationDevicesAvailable();

        /// <summary>
        /// Depends on the audio settings flag that InitVoiceMailRenderDevices also checks.
        /// </summary>
        public bool EnableVoiceMailDeviceSelection => !settingsHandler_.AudioSettings.NoDevicesAvailable;

        /// <summary>
        /// False when the session is a CTI client.
        /// </summary>
        public bool EnableTelephonySettings => !sessionData_.IsCtiClient;

        public bool EnableTelephonyDevices
        {
            get => settingsHandler_.TelephonySettings.EnableTelephonyDevices;
            set
            {
                settingsHandler_.TelephonySettings.EnableTelephonyDevices = value;
                OnPropertyChanged();
                // Raised here because EnableCommunicationDeviceSelection is computed from this
                // flag and has no notification of its own.
                OnPropertyChanged("EnableCommunicationDeviceSelection");
                settingsHandler_.Save(AvailableSetting.Telephony);
            }

        }

        /// <summary>
        /// This toggle and the ones after it write straight into the telephony settings and save
        /// the Telephony group on every change. Their getters read the settings back, so the view
        /// model keeps no local copy.
        /// </summary>
        public bool EnableEchoCancellation
        {
            get => settingsHandler_.TelephonySettings.EnableEchoCancellation;
            set
            {
                settingsHandler_.TelephonySettings.EnableEchoCancellation = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public bool EnableVoiceDetection
        {
            get => settingsHandler_.TelephonySettings.EnableVoiceDetection;
            set
            {
                settingsHandler_.TelephonySettings.EnableVoiceDetection = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public bool EnableComfortNoise
        {
            get => settingsHandler_.TelephonySettings.EnableComfortNoise;
            set
            {
                settingsHandler_.TelephonySettings.EnableComfortNoise = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public bool EnableAutomaticGain
        {
            get => settingsHandler_.TelephonySettings.EnableAutomaticGain;
            set
            {
                settingsHandler_.TelephonySettings.EnableAutomaticGain = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public bool EnableNoiseSuppression
        {
            get => settingsHandler_.TelephonySettings.EnableNoiseSuppression;
            set
            {
                settingsHandler_.TelephonySettings.EnableNoiseSuppression = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public int CaptureVolume
        {
            get => settingsHandler_.TelephonySettings.CaptureVolume;
            set
            {
                settingsHandler_.TelephonySettings.CaptureVolume = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        public int RenderVolume
        {
            get => settingsHandler_.TelephonySettings.RenderVolume;
            set
            {
                settingsHandler_.TelephonySettings.RenderVolume = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Telephony);
            }
        }

        /// <summary>
        /// Stored in the audio settings and saved under the Audio group, not Telephony.
        /// </summary>
        public int VoiceMailRenderVolume
        {
            get => settingsHandler_.AudioSettings.VoiceMailVolume;
            set
            {
                settingsHandler_.AudioSettings.VoiceMailVolume = value;
                OnPropertyChanged();
                settingsHandler_.Save(AvailableSetting.Audio);
            }
        }

        /// <summary>
        /// Has no setter, so PageOpening raises its change to refresh the bindings.
        /// </summary>
        public bool EnableExpertSettings => appCommons_.EnableExpertSettings;

        #endregion Properties

        #region Overrides of WorkItemPageBaseViewModel

        /// <summary>
        /// Called when the page closes. Ignores further device selections.
        /// </summary>
        public override void PageClosing(bool isShutDown = false)
        {
            // Device setters return early from now on, until PageOpening runs again.
            isPageClosing_ = true;
        }

        #endregion Overrides of WorkItemPageBaseViewModel

        #region Overrides of WorkItemPageBaseViewModel

        /// <summary>
        /// Called when the page opens. Fills the device lists.
        /// </summary>
        public override void PageOpening()
        {
            // The lists are filled and the selections set while isPageClosing_ is still true. The
            // flag is cleared last, so writes triggered by the refill are ignored. The two
            // properties raised next have no setters and are refreshed only here.
            InitCommunicationDevices();
            InitVoiceMailRenderDevices();
            OnPropertyChanged("EnableExpertSettings");
            OnPropertyChanged("EnableTelephonySettings");
            isPageClosing_ = false;
        }

        #endregion Overrides of WorkItemPageBaseViewModel

        #region Methods

        /// <summary>
        /// Initialize the ui's communication devices lists. Select active devices.
        /// </summary>
        private void InitCommunicationDevices()
        {
            CommunicationRenderDevices.Clear();
            foreach (var renderDevice in audioDeviceProvider_.RetrieveCommunicationRenderDeviceList())
            {
                CommunicationRenderDevices.Add(renderDevice);
            }

            CommunicationCaptureDevices.Clear();
            foreach (var captureDevice in audioDeviceProvider_.RetrieveCommunicationCaptureDeviceList())
            {
                CommunicationCaptureDevices.Add(captureDevice);
            }

            // The backing fields are set directly, bypassing the setters. Opening the page
            // therefore saves nothing and does not call the call handler.
            selectedCommunicationRenderDevice_ = settingsHandler_.TelephonySettings.RenderDevice;
            OnPropertyChanged("SelectedCommunicationRenderDevice");

            selectedCommunicationCaptureDevice_ = settingsHandler_.TelephonySettings.CaptureDevice;
            OnPropertyChanged("SelectedCommunicationCaptureDevice");

            OnPropertyChanged("EnableCommunicationDeviceSelection");
        }

        /// <summary>
        /// Initialize the ui's voice mail render lists.
        /// Select active device
        /// </summary>
        private void InitVoiceMailRenderDevices()
        {
            VoiceMailRenderDevices.Clear();
            // When no devices are available, the list stays empty and the selected field keeps its
            // previous value. The change notifications below are still raised, so the selector and
            // its enabled state refresh.
            if (!settingsHandler_.AudioSettings.NoDevicesAvailable)
            {
                foreach (var renderDevices in audioDeviceProvider_.RetrievePlaybackAudioDeviceList())
                {
                    VoiceMailRenderDevices.Add(renderDevices);
                }

                selectedVoiceBoxRenderDevice_ = settingsHandler_.AudioSettings.VoiceMailRenderDevice;
            }
            
            OnPropertyChanged("SelectedVoiceMailRenderDevice");
            OnPropertyChanged("EnableVoiceMailDeviceSelection");
        }

        #endregion Methods
    }
}
