/*
 * Binds the ring tone and jingle audio options: on/off flags, volumes and the playback device.
 * Every setter writes into the shared AudioSettings and saves that group immediately. On opening,
 * the device list is refilled from the audio device provider only when settings do not report a
 * lack of devices, and the stored device is then reassigned through SelectedRenderDevice. Once
 * PageClosing sets isPageClosing_, that setter ignores all assignments.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
	public sealed class ClientRingToneGeneralSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
	{
		//+++++++++++++++++++++++++++++++++++++++++
    private readonly AudioDeviceProvider audioDeviceProvider_;
	  private readonly ISettingsHandler settingsHandler_;
    private bool enableRenderDeviceSelection_;
    private AudioDevice selectedRenderDevice_;
    /// <summary>
    /// Guards SelectedRenderDevice against writes after closing has begun; PageOpening resets it.
    /// </summary>
    private bool isPageClosing_;

    //-----------------------------------------
		public ClientRingToneGeneralSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, AudioDeviceProvider audioDeviceProvider, ISettingsHandler settingsHandler, SessionData sessionData)
			: base(logger, dispatcher)
		{
		  audioDeviceProvider_ = audioDeviceProvider;
		  settingsHandler_ = settingsHandler;
		}

		public override string DisplayName => nameof(ClientRingToneGeneralSettingsWorkItemPageViewModel);
		
		public ObservableCollection<AudioDevice> AvailableRenderDevices { get; } = new ObservableCollection<AudioDevice>();

		public AudioDevice SelectedRenderDevice
		{
			get => selectedRenderDevice_;
			set
			{
				// Assignments arriving after PageClosing are dropped, leaving both the saved
				// device and the field unchanged.
				if (isPageClosing_)
				{
					return;
				}

				// The settings are saved before the field is updated, so the stored device and the
				// bound one match after every accepted set.
				settingsHandler_.AudioSettings.RenderDevice = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				selectedRenderDevice_ = value;

				OnPropertyChanged();
			}
		}

		public bool EnableRenderDeviceSelection
		{
			get => enableRenderDeviceSelection_;
			set
			{
				enableRenderDeviceSelection_ = value;
				OnPropertyChanged();
			}
		}

		public bool EnableRingTone
		{
			get => settingsHandler_.AudioSettings.EnableRingTone;
			set
			{
				settingsHandler_.AudioSettings.EnableRingTone = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged();
			}
		}

		public bool EnableJingles
		{
			get => settingsHandler_.AudioSettings.EnableJingles;
			set
			{
				settingsHandler_.AudioSettings.EnableJingles = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged();
			}
		}

		public int RingToneVolume
		{
			get => settingsHandler_.AudioSettings.RingToneVolume;
			set
			{
				settingsHandler_.AudioSettings.RingToneVolume = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged();
			}
		}

		public int JinglesVolume
		{
			get => settingsHandler_.AudioSettings.JinglesVolume;
			set
			{
				settingsHandler_.AudioSettings.JinglesVolume = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged();
			}
		}

    public override void PageOpening()
    {
      // When settings report no devices, selection is disabled and the device list stays empty.
      EnableRenderDeviceSelection = !settingsHandler_.AudioSettings.NoDevicesAvailable;

      AvailableRenderDevices.Clear();
      if (EnableRenderDeviceSelection)
      {
        // The list is fetched again from the provider on every opening, so devices added since the
        // last visit appear.
        var renderDevices = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();
        foreach (var audioDevice in renderDevices)
        {
          AvailableRenderDevices.Add(audioDevice);
        }

        isPageClosing_ = false;
        // Assigning through the setter rather than the field saves the stored device back and
        // raises change notification, so the view selects it in the freshly filled list.
        SelectedRenderDevice = settingsHandler_.AudioSettings.RenderDevice;
      }

      isPageClosing_ = false;
    }

    public override void PageClosing(bool isShutDown = false)
    {
      isPageClosing_ = true;
      base.PageClosing();
    }
	}
}
