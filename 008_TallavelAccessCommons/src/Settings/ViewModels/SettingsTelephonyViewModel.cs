/*
 * Exposes the telephony and voice-box audio settings to a settings page, reading and writing every
 * device, flag and volume straight through the settings handler rather than keeping copies. Each
 * setter skips unchanged values and drops writes while the page is not loaded, then stores the
 * value and raises PropertyChanged. Some setters also push the change on: device changes go to the
 * call and headset handlers, audio-processing flags go to the session handler, and render volume
 * goes to the application state handler. PageWillBeOpened loads both setting groups, refills the
 * device lists and only then marks the page loaded. PageWillBeClosed clears that flag before
 * saving both groups.
 */
namespace Tallavel.Access.Commons.Settings.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using BusinessLogic;
    using BusinessLogic.AudioHandling;
    using BusinessLogic.CallHandling;
    using BusinessLogic.ConfigurationHandling;
    using BusinessLogic.HeadsetHandling;
    using BusinessLogic.SessionHandling;
    using Logging;
    using Other;
    using TallavelConnect.ViewModels;

    public class SettingsTelephonyViewModel : PageViewModelBase
    {
        /// <summary>
        /// Source of every value this class exposes except the enable/loaded/expert flags below, so
        /// the getters always reflect whatever was last loaded or written.
        /// </summary>
        private readonly ISettingsHandler settingsHandler;
        private readonly ISessionHandler sessionHandler;
        private readonly AppCommons appCommons;
        private readonly IHeadsetHandler headsetHandler;
        private readonly ICallHandler callHandler;
        private readonly IApplicationStateHandler appStateHandler;
        private bool enableRenderDeviceSelection;
        /// <summary>
        /// Gate checked by almost every settings setter: until PageWillBeOpened finishes, and again
        /// from the start of PageWillBeClosed, writes are ignored, so notifications raised while
        /// device lists are refilled cannot overwrite loaded settings.
        /// </summary>
        private bool isLoaded;
        private bool isExpertMode;
        /// <summary>
        /// Starts true and is recomputed on each page open from the CTI-viewer flag in AppCommons.
        /// </summary>
        private bool enableTelephonySettings = true;

        /// <summary>
        /// Get-only and refilled in place by InitAudioDevices, so a view bound to this instance
        /// keeps the same collection across page openings.
        /// </summary>
        public ObservableCollection<TelephonyDevice> AvailableTelephonyRenderDevices { get; } =
            new ObservableCollection<TelephonyDevice>();

        public ObservableCollection<TelephonyDevice> AvailableTelephonyCaptureDevices { get; } =
            new ObservableCollection<TelephonyDevice>();

        public ObservableCollection<AudioDevice> AvailableVoiceBoxRenderDevices { get; } =
            new ObservableCollection<AudioDevice>();

        public SettingsTelephonyViewModel(
            IBusinessHandlerFactory businessHandlerFactory,
            AppCommons commons,
            IApplicationStateHandler appStateHandler)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            // Handlers are obtained once here and reused for the lifetime of this view model.
            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.headsetHandler = businessHandlerFactory.CreateHeadsetHandler();
            this.callHandler = businessHandlerFactory.CreateCallHandler();

            this.appCommons = commons;
            this.appStateHandler = appStateHandler;
        }

        public TelephonyDevice SelectedTelephonyRenderDevice
        {
            get => this.settingsHandler.TelephonySettings.RenderDevice;
            set
            {
                if (Equals(this.SelectedTelephonyRenderDevice, value))
                {
                    return;
                }

                // A null or early selection is dropped without raising PropertyChanged, unlike
                // SelectedVoiceBoxRenderDevice, which re-notifies in the same case.
                if (value == null || !this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.RenderDevice = value;
                this.OnPropertyChanged(nameof(this.SelectedTelephonyRenderDevice));

                // re-initialize the telephony engine for device change
                this.callHandler.UpdateTelephonyDevice(value);
                // The headset handler is refreshed after the call handler has received the new
                // device; the capture setter uses the same order.
                this.headsetHandler.UpdateDevice();
            }
        }

        public TelephonyDevice SelectedTelephonyCaptureDevice
        {
            get => this.settingsHandler.TelephonySettings.CaptureDevice;
            set
            {
                if (Equals(this.SelectedTelephonyCaptureDevice, value))
                {
                    return;
                }

                if (value == null || !this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.CaptureDevice = value;
                this.OnPropertyChanged(nameof(this.SelectedTelephonyCaptureDevice));

                // re-initialize the telephony engine for device change
                this.callHandler.UpdateTelephonyDevice(value);
                this.headsetHandler.UpdateDevice();
            }
        }

        public AudioDevice SelectedVoiceBoxRenderDevice
        {
            get => this.settingsHandler.AudioSettings.VoiceBoxRenderDevice;
            set
            {
                if (Equals(this.SelectedVoiceBoxRenderDevice, value))
                {
                    return;
                }

                if (value == null || !this.IsLoaded)
                {
                    // Notifying even though nothing was stored makes a binding re-read the stored
                    // device, so a rejected null or early selection does not stay shown.
                    this.OnPropertyChanged(nameof(this.SelectedVoiceBoxRenderDevice));
                    return;
                }

                this.settingsHandler.AudioSettings.VoiceBoxRenderDevice = value;
                this.OnPropertyChanged(nameof(this.SelectedTelephonyCaptureDevice));
                this.OnPropertyChanged(nameof(this.SelectedVoiceBoxRenderDevice));
            }
        }

        public bool EnableRenderDeviceSelection
        {
            get => this.enableRenderDeviceSelection;
            set
            {
                if (this.enableRenderDeviceSelection == value)
                {
                    return;
                }

                this.enableRenderDeviceSelection = value;
                this.OnPropertyChanged(nameof(this.EnableRenderDeviceSelection));
            }
        }

        /// <summary>
        /// Stored only; unlike the processing flags below, nothing is pushed to the session handler
        /// when this changes.
        /// </summary>
        public bool EnableTelephonyDevices
        {
            get => this.settingsHandler.TelephonySettings.EnableTelephonyDevices;
            set
            {
                if (this.EnableTelephonyDevices == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableTelephonyDevices = value;
                this.OnPropertyChanged(nameof(this.EnableTelephonyDevices));
            }
        }

        public bool EnableFenlarioSupport
        {
            get => this.settingsHandler.TelephonySettings.EnableFenlarioSupport;
            set
            {
                if (this.EnableFenlarioSupport == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableFenlarioSupport = value;
                this.OnPropertyChanged(nameof(this.EnableFenlarioSupport));
            }
        }

        /// <summary>
        /// Computed from the headset handler with no notification of its own, so PageWillBeOpened
        /// raises it to make the view re-read it on each open.
        /// </summary>
        public bool IsFenlarioSupportAvailable => this.headsetHandler.AdvancedHeadsetAvailable;

        public bool EnableEchoCancellation
        {
            get => this.settingsHandler.TelephonySettings.EnableEchoCancellation;
            set
            {
                if (this.EnableEchoCancellation == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableEchoCancellation = value;
                this.OnPropertyChanged(nameof(this.EnableEchoCancellation));
                // The flag is stored and announced first, then applied to the running session;
                // voice detection, comfort noise, automatic gain and noise suppression follow the
                // same three steps with their own TelephonyConfig member.
                this.sessionHandler.SetTelephonyConfig(TelephonyConfig.EnableEchoCancellation, value, -1, -1);
            }
        }

        public bool EnableVoiceDetection
        {
            get => this.settingsHandler.TelephonySettings.EnableVoiceDetection;
            set
            {
                if (this.EnableVoiceDetection == value)
                {
                    return;
                }


                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableVoiceDetection = value;
                this.OnPropertyChanged(nameof(this.EnableVoiceDetection));
                this.sessionHandler.SetTelephonyConfig(TelephonyConfig.EnableVoiceDetection, value, -1, -1);
            }
        }

        public bool EnableComfortNoise
        {
            get => this.settingsHandler.TelephonySettings.EnableComfortNoise;
            set
            {
                if (this.EnableComfortNoise == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableComfortNoise = value;
                this.OnPropertyChanged(nameof(this.EnableComfortNoise));
                this.sessionHandler.SetTelephonyConfig(TelephonyConfig.EnableComfortNoise, value, -1, -1);
            }
        }

        public bool EnableAutomaticGain
        {
            get => this.settingsHandler.TelephonySettings.EnableAutomaticGain;
            set
            {
                if (this.EnableAutomaticGain == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableAutomaticGain = value;
                this.OnPropertyChanged(nameof(this.EnableAutomaticGain));
                this.sessionHandler.SetTelephonyConfig(TelephonyConfig.EnableAutomaticGain, value, -1, -1);
            }
        }

        public bool EnableNoiseSuppression
        {
            get => this.settingsHandler.TelephonySettings.EnableNoiseSuppression;
            set
            {
                if (this.EnableNoiseSuppression == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.EnableNoiseSuppression = value;
                this.OnPropertyChanged(nameof(this.EnableNoiseSuppression));
                this.sessionHandler.SetTelephonyConfig(TelephonyConfig.EnableNoiseSupression, value, -1, -1);
            }
        }

        public int CaptureVolume
        {
            get => this.settingsHandler.TelephonySettings.CaptureVolume;
            set
            {
                if (this.CaptureVolume == value)
                {
                    return;
                }

                // Example: with 50 stored, writing 50 returns at the equality check, and writing
                // 70 before the page opens returns here, so the getter still yields 50.
                if (!this.IsLoaded)
                {
                    return;
                }

                // Stored only; the new capture volume reaches persistent storage when
                // PageWillBeClosed saves the telephony group.
                this.settingsHandler.TelephonySettings.CaptureVolume = value;
                this.OnPropertyChanged(nameof(this.CaptureVolume));
            }
        }

        public int RenderVolume
        {
            get => this.settingsHandler.TelephonySettings.RenderVolume;
            set
            {
                if (this.RenderVolume == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.TelephonySettings.RenderVolume = value;
                this.OnPropertyChanged(nameof(this.RenderVolume));
                // The only volume setter that reports its change to the application state handler;
                // VoiceBoxRenderVolume just stores its value.
                this.appStateHandler.OnSettingsChanged(ChangedSetting.TelephonyRenderVolume);
            }
        }

        public int VoiceBoxRenderVolume
        {
            get => this.settingsHandler.AudioSettings.VoiceBoxVolume;
            set
            {
                if (this.VoiceBoxRenderVolume == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.VoiceBoxVolume = value;
                this.OnPropertyChanged(nameof(this.VoiceBoxRenderVolume));
            }
        }

        public bool EnableExpertSettings => this.appCommons.EnableExpertSettings;

        /// <summary>
        /// Raises its own change notification, so views can bind to the loaded state as well.
        /// </summary>
        public bool IsLoaded
        {
            get => this.isLoaded;
            set
            {
                if (this.isLoaded == value)
                {
                    return;
                }

                this.isLoaded = value;
                this.OnPropertyChanged(nameof(this.IsLoaded));
            }
        }

        /// <summary>
        /// Only set through this property; PageWillBeOpened re-raises its notification without
        /// changing the value.
        /// </summary>
        public bool IsExpertMode
        {
            get => this.isExpertMode;
            set
            {
                if (this.isExpertMode == value)
                {
                    return;
                }

                this.isExpertMode = value;
                this.OnPropertyChanged(nameof(this.IsExpertMode));
            }
        }

        public bool EnableTelephonySettings
        {
            get => this.enableTelephonySettings;
            set
            {
                if (this.enableTelephonySettings == value)
                {
                    return;
                }

                this.enableTelephonySettings = value;
                this.OnPropertyChanged(nameof(this.EnableTelephonySettings));
            }
        }

        /// <summary>
        /// The page name is the class name itself.
        /// </summary>
        public override string DisplayName => nameof(SettingsTelephonyViewModel);

        public static ILog Logger { get; } = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// The page never blocks navigation on validation.
        /// </summary>
        public override bool IsValid() => true;

        /// <summary>
        /// Order matters: both setting groups must be loaded before the device lists and selections
        /// are announced, and IsLoaded becomes true only at the end so binding updates raised
        /// during these steps are ignored.
        /// </summary>
        public override void PageWillBeOpened()
        {
            this.settingsHandler.Load(AvailableSetting.Telephony);
            this.settingsHandler.Load(AvailableSetting.Audio);
            this.InitAudioDevices();
            this.OnPropertyChanged(nameof(this.IsFenlarioSupportAvailable));
            this.OnPropertyChanged(nameof(this.EnableExpertSettings));
            this.OnPropertyChanged(nameof(this.IsExpertMode));
            // A CTI viewer gets the telephony settings disabled; any other instance gets them
            // enabled.
            this.EnableTelephonySettings = !this.appCommons.IsCtiViewer;

            base.PageWillBeOpened();
            // From here on, user changes are accepted and written to the settings handler.
            this.IsLoaded = true;
        }

        public override void PageWillBeClosed()
        {
            // Cleared before saving so no binding write during teardown can change settings after,
            // or while, they are saved.
            this.IsLoaded = false;
            this.settingsHandler.Save(AvailableSetting.Telephony);
            this.settingsHandler.Save(AvailableSetting.Audio);

            base.PageWillBeClosed();
        }

        /// <summary>
        /// Replaces the contents of the three device collections with the current device lists from
        /// SystemDataProvider, then announces the stored selections so views can match them against
        /// the new items.
        /// </summary>
        private void InitAudioDevices()
        {
            var captureDevices = SystemDataProvider.CaptureTelephonyDevices;
            this.AvailableTelephonyCaptureDevices.Clear();
            foreach (var device in captureDevices)
            {
                this.AvailableTelephonyCaptureDevices.Add(device);
            }

            // Capture selection is only re-announced when at least one capture device exists; with
            // an empty list the previous notification state is left as is.
            if (this.AvailableTelephonyCaptureDevices.Any())
            {
                this.OnPropertyChanged(nameof(this.SelectedTelephonyCaptureDevice));
            }

            var renderDevices = SystemDataProvider.RenderTelephonyDevices;
            this.AvailableTelephonyRenderDevices.Clear();
            foreach (var device in renderDevices)
            {
                this.AvailableTelephonyRenderDevices.Add(device);
            }

            // Same rule as for capture devices: the render selection is re-announced only when the
            // list has entries.
            if (this.AvailableTelephonyRenderDevices.Any())
            {
                this.OnPropertyChanged(nameof(this.SelectedTelephonyRenderDevice));
            }

            var voiceBoxDevices = SystemDataProvider.RenderAudioDevices;
            this.AvailableVoiceBoxRenderDevices.Clear();
            foreach (var device in voiceBoxDevices)
            {
                this.AvailableVoiceBoxRenderDevices.Add(device);
            }

            // Voice-box device selection is enabled exactly when at least one render audio device
            // was found.
            this.EnableRenderDeviceSelection = this.AvailableVoiceBoxRenderDevices.Any();
            // Raised unconditionally, even when no voice-box devices exist, unlike the two
            // telephony selections above.
            this.OnPropertyChanged(nameof(this.SelectedVoiceBoxRenderDevice));
        }
    }
}
