/*
 * Backs a settings page for ringtones and audio output. It shows the audio settings held by the
 * settings handler as bindable properties, lists the available ringtones and render devices, and
 * shows system and per-contact ringtone mappings whose edits are saved through the ringtone
 * handler. PageWillBeOpened loads the settings, refills all four collections, hooks the
 * playback-finished event and sets IsLoaded last. PageWillBeClosed clears IsLoaded, saves the
 * audio settings, stops playback and detaches callbacks. Preview playback is tracked in
 * playingMapping, which is set when a tone starts and cleared by the playback-finished handler on
 * the dispatcher thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Logging;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.Settings.ViewModels
{
    public class SettingsRingtoneViewModel : PageViewModelBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IRingtoneHandler ringToneHandler;
        private readonly ISettingsHandler settingsHandler;
        private readonly AppCommons appCommons;
        private readonly IContactHandler contactHandler;
        /// <summary>
        /// The mapping currently marked as playing, or null when no preview is running;
        /// OnPlaySelectedSound sets it and the playback-finished handler or PageWillBeClosed clears
        /// it.
        /// </summary>
        private RingtoneMappingViewModel playingMapping;
        /// <summary>
        /// Set when one preview replaces another, so that the next handled playback-finished event
        /// does not clear the new playingMapping; the handler resets it after every event it
        /// handles.
        /// </summary>
        private volatile bool ignoreStop;
        private bool enableRenderDeviceSelection;
        private bool isLoaded;

        public ObservableCollection<string> AvailableRingtones { get; } = new ObservableCollection<string>();

        public ObservableCollection<RingtoneMappingViewModel> SystemMappings { get; } = new ObservableCollection<RingtoneMappingViewModel>();

        public ObservableCollection<UniqueMappingViewModel> UniqueMappings { get; } = new ObservableCollection<UniqueMappingViewModel>();

        public ObservableCollection<AudioDevice> AvailableRenderDevices { get; } = new ObservableCollection<AudioDevice>();

        public SettingsRingtoneViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            // The handlers are created once here and kept for the lifetime of the view model;
            // every page open and close reuses them.
            this.ringToneHandler = businessHandlerFactory.CreateRingtoneHandler();
            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.appCommons = appCommons;

            this.AddMappingCommand = new RelayCommand(this.OnAddSoundMapping);
            this.DeleteMappingCommand = new RelayCommand(this.OnDeleteSoundMapping);
            this.PlaySelectedSoundCommand = new RelayCommand<RingtoneMappingViewModel>(this.OnPlaySelectedSound);
            // Double-click and context-menu opening are bound to no-op commands, so the view's
            // bindings always resolve to a command.
            this.RowDoubleClickCommand = new RelayCommand(param => { this.DoNothing(); });
            this.ContextActionsOpeningCommand = new RelayCommand(param => { this.DoNothing(); });
        }

        public AudioDevice SelectedRenderDevice
        {
            get
            {
                return this.settingsHandler.AudioSettings.RenderDevice;
            }

            set
            {
                // The static Equals handles a null current device, so picking the same device
                // again does not write or raise a change.
                if (Equals(this.SelectedRenderDevice, value))
                {
                    return;
                }

                // A null selection is ignored, and so is any write while the page is not loaded,
                // so the stored device is never cleared from the view.
                if (value == null || !this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.RenderDevice = value;
                this.OnPropertyChanged(nameof(this.SelectedRenderDevice));
            }
        }

        public bool EnableRenderDeviceSelection
        {
            get
            {
                return this.enableRenderDeviceSelection;
            }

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

        public bool EnableRingtone
        {
            get
            {
                return this.settingsHandler.AudioSettings.EnableRingtone;
            }

            set
            {
                if (this.EnableRingtone == value)
                {
                    return;
                }

                // Writes are dropped until PageWillBeOpened has finished and after
                // PageWillBeClosed has started, so bindings that push values during setup or
                // teardown cannot change the settings that get saved.
                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.EnableRingtone = value;
                this.OnPropertyChanged(nameof(this.EnableRingtone));
            }
        }

        public bool EnableJingles
        {
            get
            {
                return this.settingsHandler.AudioSettings.EnableJingles;
            }

            set
            {
                if (this.EnableJingles == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.EnableJingles = value;
                this.OnPropertyChanged(nameof(this.EnableJingles));
            }
        }

        public int RingtoneVolume
        {
            get
            {
                return this.settingsHandler.AudioSettings.RingtoneVolume;
            }

            set
            {
                if (this.RingtoneVolume == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.RingtoneVolume = value;
                this.OnPropertyChanged(nameof(this.RingtoneVolume));
            }
        }

        public int JinglesVolume
        {
            get
            {
                return this.settingsHandler.AudioSettings.JinglesVolume;
            }

            set
            {
                if (this.JinglesVolume == value)
                {
                    return;
                }

                if (!this.IsLoaded)
                {
                    return;
                }

                this.settingsHandler.AudioSettings.JinglesVolume = value;
                this.OnPropertyChanged(nameof(this.JinglesVolume));
            }
        }

        /// <summary>
        /// Set true only at the end of PageWillBeOpened and false at the start of PageWillBeClosed;
        /// every audio setter checks it.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return this.isLoaded;
            }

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

        public ICommand AddMappingCommand { get; }

        public ICommand DeleteMappingCommand { get; }

        public ICommand PlaySelectedSoundCommand { get; }

        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        public override string DisplayName
        {
            get
            {
                return "SettingsRingtoneViewModel";
            }
        }

        /// <summary>
        /// Always false, so the view never offers a context menu for the mapping rows.
        /// </summary>
        public bool ContextMenuEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        public override void PageWillBeOpened()
        {
            // The audio settings are loaded first, so that the property getters and the device
            // list below read fresh values.
            this.settingsHandler.Load(AvailableSetting.Audio);
            this.InitAudioDevices();

            logger.Debug("Loading mappings and available ring tones");
            this.AvailableRingtones.Clear();
            foreach (string ringtone in this.ringToneHandler.AvailableRingTones)
            {
                this.AvailableRingtones.Add(ringtone);
            }

            // Removing the handler before adding it keeps a single subscription when the page is
            // opened more than once.
            this.ringToneHandler.RingTonePlaybackFinished -= this.RingTonePlaybackFinishedHandler;
            this.ringToneHandler.RingTonePlaybackFinished += this.RingTonePlaybackFinishedHandler;

            base.PageWillBeOpened();

            logger.Trace("Creating system mappings...");
            this.SystemMappings.Clear();
            foreach (RingtoneMappingViewModel vm in this.ringToneHandler.SystemMappings)
            {
                this.SystemMappings.Add(vm);
                // The callback saves the mapping through the ringtone handler whenever its
                // ringtone assignment changes.
                vm.UpdateRingtoneAssignment = this.UpdateViewModel;
            }

            logger.Trace("Creating unique mappings...");
            this.UniqueMappings.Clear();
            // User entries are excluded, so only other contacts can be matched to or chosen for a
            // unique mapping.
            var contactList = this.contactHandler.CurrentContacts
                .Where(cvm => !cvm.IsUser)
                .ToArray();

            foreach (RingtoneMappingViewModel uniqueMapping in this.ringToneHandler.UniqueMappings)
            {
                // The number match ignores case, so a mapping number "abc" pairs with a contact
                // whose CallNumber is "ABC".
                var contact = contactList.FirstOrDefault(ct => ct.CallNumber.Equals(uniqueMapping.Number, StringComparison.OrdinalIgnoreCase));
                // A mapping whose number matches no listed contact is not shown and gets no save
                // callback, but it stays in the ringtone handler.
                if (contact == null)
                {
                    continue;
                }

                uniqueMapping.UpdateRingtoneAssignment = this.UpdateViewModel;
                var mapping = new UniqueMappingViewModel(contactList, contact, uniqueMapping);
                this.UniqueMappings.Add(mapping);
            }

            // Set last so that the setters accept user changes only once every collection has been
            // filled.
            this.IsLoaded = true;
        }

        public override void PageWillBeClosed()
        {
            // Cleared before saving, so binding updates caused by teardown are not written into
            // the settings being saved.
            this.IsLoaded = false;
            this.settingsHandler.Save(AvailableSetting.Audio);
            this.ringToneHandler.StopRingTone(string.Empty);

            this.SystemMappings.ToList().AddRange(this.UniqueMappings.Where(um => um.SelectedContactViewModel != null).Select(vm => vm.RingtoneViewModel));
            // Callbacks are detached and the playing flags are reset, so the shared mapping
            // objects do not call back into this page once it is closed.
            foreach (RingtoneMappingViewModel mapping in this.ringToneHandler.SystemMappings)
            {
                mapping.UpdateRingtoneAssignment = null;
                mapping.IsPlaying = false;
            }

            foreach (UniqueMappingViewModel mapping in this.UniqueMappings)
            {
                mapping.UpdateRingtoneAssignment = null;
                mapping.IsPlaying = false;
            }

            base.PageWillBeClosed();

            // The event is unsubscribed before the final stop, so that stop's finished event is
            // never handled here; playingMapping is cleared directly instead.
            this.ringToneHandler.RingTonePlaybackFinished -= this.RingTonePlaybackFinishedHandler;
            this.ringToneHandler.StopRingTone(string.Empty);
            this.playingMapping = null;
        }

        /// <summary>
        /// On explicit disposal the event subscription is removed and any preview is stopped,
        /// whether or not the page was closed first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ringToneHandler.RingTonePlaybackFinished -= this.RingTonePlaybackFinishedHandler;
                this.ringToneHandler.StopRingTone(string.Empty);
            }

            base.Dispose(disposing);
        }

        private void RingTonePlaybackFinishedHandler(object sender, EventArgs e)
        {
            // The event can arrive off the dispatcher thread; in that case the handler queues
            // itself again through BeginInvoke, so the state changes below run only on the
            // dispatcher thread.
            if (this.Dispatcher.CheckAccess())
            {
                // When ignoreStop is set, this event is skipped because it belongs to the replaced
                // preview, and the new playingMapping keeps its playing state.
                if (!this.ignoreStop && this.playingMapping != null)
                {
                    this.playingMapping.IsPlaying = false;
                    this.playingMapping = null;
                }

                this.ignoreStop = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new EventHandler(this.RingTonePlaybackFinishedHandler), new object[] { sender, e });
            }
        }

        private void OnDeleteSoundMapping(object sender)
        {
            // Only unique mappings can be deleted; any other parameter, including null, is
            // ignored.
            if (!(sender is UniqueMappingViewModel viewModel))
            {
                return;
            }

            // Only playback is stopped here; playingMapping is cleared later by the
            // playback-finished handler.
            if (viewModel.IsPlaying)
            {
                this.ringToneHandler.StopRingTone(string.Empty);
            }

            logger.Debug("Removing unique mapping '{0}/{1}/{2}'", viewModel.Id, viewModel.KeyName, viewModel.RingtoneViewModel.Number);
            // The callback is detached before removal so that the removed row cannot trigger
            // further saves.
            viewModel.UpdateRingtoneAssignment = null;
            this.UniqueMappings.Remove(viewModel);
            this.ringToneHandler.RemoveMapping(viewModel.RingtoneViewModel);
        }

        /// <summary>
        /// Requires at least one available ringtone: First throws InvalidOperationException when
        /// AvailableRingtones is empty.
        /// </summary>
        private void OnAddSoundMapping(object sender)
        {
            var mapping = new UniqueMappingViewModel(
                 this.contactHandler.CurrentContacts.Where(cvm => !cvm.IsUser).ToArray()
            ) {
                KeyName = this.AvailableRingtones.First(),
                Owner = this.appCommons.EntityId,
                UpdateRingtoneAssignment = this.UpdateViewModel
            };
            logger.Debug("Creating new unique sound mapping with Id '{0}'", mapping.Id);
            this.UniqueMappings.Add(mapping);
            // The new mapping is registered with the ringtone handler straight away, before a
            // contact has been chosen for it.
            this.ringToneHandler.AddMapping(mapping.RingtoneViewModel);
        }

        private void OnPlaySelectedSound(RingtoneMappingViewModel mappingToPlay)
        {
            // Three cases: no preview is running, so start this one; a different mapping is
            // playing, so switch to it; or the same mapping is clicked again, so stop it.
            if (this.playingMapping == null)
            {
                logger.Debug("Playing '{0}'", mappingToPlay.KeyName);
                mappingToPlay.IsPlaying = this.ringToneHandler.PlayRingTone(mappingToPlay.KeyName);
                mappingToPlay.IsPlaying = true;
                this.ignoreStop = false;
                this.playingMapping = mappingToPlay;
            }
            else if (!this.playingMapping.Equals(mappingToPlay))
            {
                logger.Debug("Stopping previous replay and starting new with '{0}'", mappingToPlay.KeyName);
                this.playingMapping.IsPlaying = false;
                // Marks the finished event expected for the interrupted tone as one to skip, so it
                // does not reset the mapping that starts next.
                this.ignoreStop = true;
                mappingToPlay.IsPlaying = this.ringToneHandler.PlayRingTone(mappingToPlay.KeyName);
                mappingToPlay.IsPlaying = true;
                this.playingMapping = mappingToPlay;
            }
            else
            {
                logger.Debug("Stopping replay");
                // playingMapping is left set here; the playback-finished handler clears it and the
                // row's IsPlaying flag when the stop is reported.
                this.ringToneHandler.StopRingTone(string.Empty);
            }
        }

        private void DoNothing()
        {
        }

        /// <summary>
        /// Used as the UpdateRingtoneAssignment callback on every mapping shown; each change is
        /// saved at once through SaveMapping.
        /// </summary>
        private void UpdateViewModel(RingtoneMappingViewModel vm)
        {
            logger.Debug("Updating mapping '{0}' to '{1}' with '{2}'", vm.Id, vm.Number, vm.KeyName);
            this.ringToneHandler.SaveMapping(vm);
        }

        private void InitAudioDevices()
        {
            var devices = SystemDataProvider.RenderAudioDevices;
            this.AvailableRenderDevices.Clear();

            foreach (AudioDevice audioDevice in devices)
            {
                this.AvailableRenderDevices.Add(audioDevice);
            }

            // With no render devices, selection is turned off rather than showing an empty list.
            this.EnableRenderDeviceSelection = this.AvailableRenderDevices.Any();

            // Raised because the settings were just reloaded, so the view reads the stored device
            // again now that the list has been refilled.
            this.OnPropertyChanged(nameof(this.SelectedRenderDevice));
        }
    }
}
