/*
 * Ring-tone settings page. Audio toggles, volumes and the playback device are read from and
 * written straight to the settings handler, and each setter saves the audio settings immediately.
 * PageOpening rebuilds the device list, the eligible contacts and both mapping collections from
 * the replay handler, then subscribes to the replay-finished event; PageClosing stops any preview
 * and unsubscribes, so the two calls must be paired. Unique mappings become rows bound to a sorted
 * view of eligible contacts, other mappings become system rows, and edits to a row's jingle or
 * number are pushed back to the replay handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Services.PlaybackService;

namespace Tallavel.Access.Concierge.ViewModels.Settings
{
	public sealed class ConciergeRingToneSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
	{
		private readonly AudioDeviceProvider audioDeviceProvider_;
		private readonly ISettingsHandler settingsHandler_;
		private readonly IVCardHandler vCardHandler_;
		private readonly IAudioReplayHandler audioReplayHandler_;
		private readonly SessionData sessionData_;

		/// <summary>
		/// Contacts that can be chosen as mapping targets: every vCard except e-mail entries and
		/// the session's own entity. The list is rebuilt on each PageOpening and is null before the
		/// first one.
		/// </summary>
		private List<VCardViewModel> availableTargetContacts_;
		private bool enableRenderDeviceSelection_;
		private AudioDevice selectedRenderDevice_;
		/// <summary>
		/// While true, SelectedRenderDevice ignores assignments, so nothing is saved between
		/// PageClosing and the next PageOpening.
		/// </summary>
		private bool isPageClosing_;
		/// <summary>
		/// True only while PageOpening builds rows, so that their property changes are not written
		/// back to the replay handler.
		/// </summary>
		private bool isPageOpening_;
		private bool isPlaying_;
		private SystemRingToneMappingViewModel selectedMappingViewModel_;

		public ObservableCollection<AudioDevice> AvailableRenderDevices { get; } = new ObservableCollection<AudioDevice>();

		public ObservableCollection<SystemRingToneMappingViewModel> SystemMappings { get; } = new ObservableCollection<SystemRingToneMappingViewModel>();

		public ObservableCollection<SystemRingToneMappingViewModel> UniqueMappings { get; } = new ObservableCollection<SystemRingToneMappingViewModel>();

		public ConciergeRingToneSettingsWorkItemPageViewModel(
			ILogger logger, 
			Dispatcher dispatcher, 
			SessionData sessionData,
			AudioDeviceProvider audioDeviceProvider, 
			ISettingsHandler settingsHandler,
			ISessionContainer sessionContainer)
			: base(logger, dispatcher)
		{
			sessionData_ = sessionData;
			audioDeviceProvider_ = audioDeviceProvider;
			settingsHandler_ = settingsHandler;
			vCardHandler_ = sessionContainer.GetVCardHandler();
			audioReplayHandler_ = sessionContainer.GetAudioReplayHandler();
			
			PlaySelectedSoundCommand = new SmartRelayCommand<SystemRingToneMappingViewModel>(ExecutePlaySelectedSoundCommand);
			AddMappingCommand = new SmartRelayCommand(ExecuteAddMappingCommand);
			DeleteMappingCommand = new SmartRelayCommand<SystemRingToneMappingViewModel>(ExecuteDeleteMappingCommand);
		}

		public ICommand PlaySelectedSoundCommand { get; }

		public ICommand AddMappingCommand { get; }

		public ICommand DeleteMappingCommand { get; }

		public ICommand RowDoubleClickCommand { get; }

		public ICommand ContextActionsOpeningCommand { get; }

		public override string DisplayName => "ConciergeRingToneSettingsWorkItemPageViewModel";
		
		public IReadOnlyCollection<string> RingToneJingles
		{
			// Read live from the replay handler on each access; new rows take the first entry.
			get { return audioReplayHandler_.RingToneJingles; }
		}

		public SystemRingToneMappingViewModel SelectedMappingViewModel
		{
			get { return selectedMappingViewModel_; }
			set
			{
				selectedMappingViewModel_ = value;
				OnPropertyChanged(nameof(SelectedMappingViewModel));
			}
		}

		public AudioDevice SelectedRenderDevice
		{
			get { return selectedRenderDevice_; }
			set
			{
				// Assignments after closing are dropped, and neither the saved device nor the
				// jingle device changes.
				if (isPageClosing_)
					return;

				// The device is saved before the field and the jingle device are updated, so even
				// the assignment made during PageOpening triggers a save.
				settingsHandler_.AudioSettings.RenderDevice = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);

				selectedRenderDevice_ = value;
				audioReplayHandler_.JingleAudioDevice = value;
				OnPropertyChanged(nameof(SelectedRenderDevice));
			}
		}

		public bool EnableRenderDeviceSelection
		{
			get { return enableRenderDeviceSelection_; }
			set
			{
				enableRenderDeviceSelection_ = value;
				OnPropertyChanged(nameof(EnableRenderDeviceSelection));
			}
		}

		public bool EnableRingTone
		{
			// No local copy is kept: this and the other audio properties read the settings object
			// directly, and each setter saves all audio settings.
			get { return settingsHandler_.AudioSettings.EnableRingTone; }
			set
			{
				settingsHandler_.AudioSettings.EnableRingTone = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged(nameof(EnableRingTone));
			}
		}

		public bool EnableJingles
		{
			get { return settingsHandler_.AudioSettings.EnableJingles; }
			set
			{
				settingsHandler_.AudioSettings.EnableJingles = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged(nameof(EnableJingles));
			}
		}

		public int RingToneVolume
		{
			get { return settingsHandler_.AudioSettings.RingToneVolume; }
			set
			{
				settingsHandler_.AudioSettings.RingToneVolume = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged(nameof(RingToneVolume));
			}
		}

		public int JinglesVolume
		{
			get { return settingsHandler_.AudioSettings.JinglesVolume; }
			set
			{
				settingsHandler_.AudioSettings.JinglesVolume = value;
				settingsHandler_.Save(AvailableSetting.AudioSettings);
				OnPropertyChanged(nameof(JinglesVolume));
			}
		}

		public bool IsPlaying
		{
			get { return isPlaying_; }
			set
			{
				isPlaying_ = value;
				OnPropertyChanged(nameof(IsPlaying));
			}
		}

		public bool IsContextMenuEnabled { get { return false; } }


		public override void PageOpening()
		{
			isPageOpening_ = true;

			// When the settings report no devices, the list stays empty and the current selection
			// is left as it is.
			EnableRenderDeviceSelection = !settingsHandler_.AudioSettings.NoDevicesAvailable;
			AvailableRenderDevices.Clear();
			if (EnableRenderDeviceSelection)
			{
				var enumerateAudioDeviceList = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();

				foreach (var audioDevice in enumerateAudioDeviceList)
				{
					AvailableRenderDevices.Add(audioDevice);
				}

				// Cleared before the assignment; otherwise a previous PageClosing would make the
				// setter discard the stored device.
				isPageClosing_ = false;
				SelectedRenderDevice = settingsHandler_.AudioSettings.RenderDevice;
			}

			availableTargetContacts_ = vCardHandler_
				.VCards
				.Where(x => x.EntityType != VCardViewModelType.Email && x.EntityId != sessionData_.EntityId)
				.ToList();

			SystemMappings.Clear();
			UniqueMappings.Clear();

			foreach (var ringToneJingleMapping in audioReplayHandler_.RingToneJingleMappings)
			{
				// A unique mapping is shown only when it has a number that matches an eligible
				// contact. Others are skipped here but are not removed from the handler.
				if (ringToneJingleMapping.TypeMapping == RingToneTypeMapping.Unique)
				{
					if (!string.IsNullOrEmpty(ringToneJingleMapping.CallNumber))
					{
						var vCardViewModel = availableTargetContacts_.FirstOrDefault(x => x.CallNumber == ringToneJingleMapping.CallNumber);

						if (vCardViewModel != null)
						{
							AddMappingViewModel(ringToneJingleMapping, false, vCardViewModel);
						}
					}

					continue;
				}
				
				AddMappingViewModel(ringToneJingleMapping, true);
			}

			// Subscribed on every opening and removed in PageClosing; without that pairing,
			// repeated openings would attach the handler several times.
			audioReplayHandler_.SettingsRingToneJingleReplayFinished += AudioReplayHandler_SettingsRingToneJingleReplayFinished;

			// From here on, edits to mapping rows are forwarded to the replay handler.
			isPageClosing_ = false;
			isPageOpening_ = false;
		}

		public override void PageClosing(bool isShutDown = false)
		{
			base.PageClosing(isShutDown);
			// Set after the base closing and before stopping the preview, which locks the device
			// setter.
			isPageClosing_ = true;
			
			audioReplayHandler_.StopSettingsRingToneJingle();
			audioReplayHandler_.SettingsRingToneJingleReplayFinished -= AudioReplayHandler_SettingsRingToneJingleReplayFinished;
		}

		private void ExecutePlaySelectedSoundCommand(SystemRingToneMappingViewModel viewModel)
		{
			// Stops the previous preview and clears its flag first, so passing null works as a
			// plain stop.
			if (selectedMappingViewModel_ != null)
			{
				selectedMappingViewModel_.IsPlaying = false;
				audioReplayHandler_.StopSettingsRingToneJingle();
			}

			if (viewModel == null)
				return;

			// The row is remembered even if playback fails, so the finished event and the next
			// play call act on it.
			selectedMappingViewModel_ = viewModel;

			var result = audioReplayHandler_.PlaySettingsRingToneJingle(viewModel.JingleName);
			if (result.IsSuccess)
			{
				viewModel.IsPlaying = true;
			}
		}

		private void ExecuteAddMappingCommand()
		{
			// A new row defaults to the first eligible contact in unsorted list order and to the
			// first jingle.
			var vCardViewModel = availableTargetContacts_.FirstOrDefault();
			if (vCardViewModel == null)
			{
				Logger.Warn("Initial VCardViewModel not available.");
				return;
			}

			var newMapping = 
				new RingToneMapping(sessionData_.EntityId, vCardViewModel.CallNumber, RingToneJingles.First());

			// The new mapping is only added to UniqueMappings here. It reaches the replay handler
			// when its jingle or number is first changed, through the handler attached in
			// AddMappingViewModel.
			AddMappingViewModel(newMapping, false, vCardViewModel);
		}

		private void ExecuteDeleteMappingCommand(SystemRingToneMappingViewModel mappingToDelete)
		{
			// The row leaves the list only when the handler reports that the deletion succeeded.
			var result = audioReplayHandler_.DeleteUniqueRingToneMapping(mappingToDelete.RingToneMapping);
			if (result.IsSuccess)
			{
				UniqueMappings.Remove(mappingToDelete);
			}
		}

		private void AudioReplayHandler_SettingsRingToneJingleReplayFinished(object sender, EventArgs e)
		{
			// Clears the playing flag of the row last started by the play command.
			if (selectedMappingViewModel_ != null)
			{
				selectedMappingViewModel_.IsPlaying = false;
			}
		}

		private void AddMappingViewModel(
			RingToneMapping mapping,
			bool isSystemMapping,
			VCardViewModel selectedVCardViewModel = null)
		{
			SystemRingToneMappingViewModel mappingViewModel;

			if (isSystemMapping)
			{
				mappingViewModel = new SystemRingToneMappingViewModel(mapping);
			}
			else
			{
				// Each unique row gets its own view over the shared contact list, sorted ascending
				// by DisplayName.
				var viewSource = new CollectionViewSource { Source = availableTargetContacts_ };
				ICollectionView collectionViewTargetContacts = viewSource.View;
				collectionViewTargetContacts.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));

				mappingViewModel =
					new SystemRingToneMappingViewModel(mapping, collectionViewTargetContacts, selectedVCardViewModel);
			}

			if (isSystemMapping)
				SystemMappings.Add(mappingViewModel);
			else
				UniqueMappings.Add(mappingViewModel);

			// Attached through the weak event manager, so the row's PropertyChanged event does not
			// hold a strong reference to this handler.
			WeakEventManager<SystemRingToneMappingViewModel, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(
				mappingViewModel,
				nameof(SystemRingToneMappingViewModel.PropertyChanged),
				(sender, args) =>
				{
					if (isPageOpening_)
						return;

					// Only jingle and call-number changes are persisted; for example, IsPlaying
					// toggled during a preview is ignored.
					if (args.PropertyName != nameof(SystemRingToneMappingViewModel.JingleName)
						&& args.PropertyName != nameof(SystemRingToneMappingViewModel.CallNumber))
						return;

					var changedMapping = sender as SystemRingToneMappingViewModel;
					if (changedMapping != null)
					{
						audioReplayHandler_.AddOrUpdateUniqueRingToneMapping(changedMapping.RingToneMapping);
					}
				});
		}
	}
}
