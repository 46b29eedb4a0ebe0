/*
 * Backs the page for creating or editing one address book contact and its optional custom ring
 * tone jingle. SetActiveVCard must run before any binding reads the page: it records the mode,
 * builds a baseline VCardViewModel and captures the jingle state, then binds the passed contact,
 * which the wrapper properties edit in place. IsSavePossible compares the live values against that
 * baseline. ApplyEditCommand sends the contact to the vCard handler and creates, renames or
 * deletes the ring tone mapping through the audio replay handler. Closing is requested through
 * AddUpdatePageCloseRequested, either on cancel or whenever the vCard handler raises
 * VCardCrudOperationExecuted.
 */
namespace Tallavel.Access.ClientShared.ViewModels.AddressBook
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Ninject.Extensions.Logging;

    using Tallavel.Access.ClientShared.ComponentModel;
    using Tallavel.Access.DomainLogic.Controller;
    using Tallavel.Access.DomainLogic.Handler;
    using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
    using CallHandler = Tallavel.Access.DomainLogic.Handler.CallHandler;
    using Tallavel.Access.DomainLogic.Handler.VCardHandler;
    using Tallavel.Access.Localization.SupportedLanguages;

    public class AddressBookAddUpdateWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        private readonly IVCardHandler vCardHandler_;
        private readonly IAudioReplayHandler audioReplayHandler_;
        private readonly SharedData sharedData_;
        private readonly SessionData sessionData_;

        private VCardViewModel activeVCardViewModel_;
        /// <summary>
        /// Baseline built in SetActiveVCard from the incoming contact; DetectChanges compares
        /// against it and cancel passes it to Update on the active contact.
        /// </summary>
        private VCardViewModel originalVCardViewModel_;
        private string contactHeadlineText_;
        private string selectedCustomJingle_;
        /// <summary>
        /// Jingle selection and enabled flag as they stood at the end of SetActiveVCard, so a
        /// jingle preloaded from an existing mapping does not count as an edit.
        /// </summary>
        private string originalSelectedCustomJingle_;
        /// <summary>
        /// Decides between create and update in ExecuteApplyEditCommand and is passed along with
        /// every close request.
        /// </summary>
        private RequestedMode currentMode_;
        private bool isPlaying_;
        private bool isCustomJingleEnabled_;
        private bool originalIsCustomJingleEnabled_;
        private bool isFavoriteEnabled_;

        public AddressBookAddUpdateWorkItemPageViewModel(
            ILogger logger,
            SharedData sharedData,
            SessionData sessionData,
            ISessionContainer sessionContainer,
            Dispatcher dispatcher) : base(logger, dispatcher)
        {
            sharedData_ = sharedData;
            sessionData_ = sessionData;
            // Both handlers come from the session container once; their events are unsubscribed
            // only when PageClosing runs with isShutDown set.
            vCardHandler_ = sessionContainer.GetVCardHandler();
            audioReplayHandler_ = sessionContainer.GetAudioReplayHandler();

            vCardHandler_.VCardCrudOperationExecuted += VCardHandler_VCardCrudOperationExecuted;
            audioReplayHandler_.SettingsRingToneJingleReplayFinished += AudioReplayHandler_SettingsRingToneJingleReplayFinished;
            CancelEditCommand = new SmartRelayCommand(ExecuteCancelEditCommand);
            ApplyEditCommand = new SmartRelayCommand(ExecuteApplyEditCommand);
            PlayStopCommand = new SmartRelayCommand<string>(ExecutePlayStopCommand);
        }

        public event EventHandler<AddUpdatePageRequestedEventArgs> AddUpdatePageCloseRequested;

        public ICommand CancelEditCommand { get; }

        public ICommand ApplyEditCommand { get; }

        public ICommand PlayStopCommand { get; }

        public override string DisplayName => nameof(AddressBookAddUpdateWorkItemPageViewModel);

        /// <summary>
        /// The first entry serves as the default selection; FirstOrDefault yields null when the
        /// list is empty.
        /// </summary>
        public IReadOnlyCollection<string> AvailableJingles => audioReplayHandler_.RingToneJingles;

        public VCardViewModel ActiveVCardViewModel
        {
            get => activeVCardViewModel_;
            set => SetProperty(ref activeVCardViewModel_, value);
        }

        public string ContactHeadlineText
        {
            get => contactHeadlineText_;
            set => SetProperty(ref contactHeadlineText_, value);
        }

        /// <summary>
        /// Reads ActiveVCardViewModel, so it is only valid after SetActiveVCard; only external
        /// contacts allow name editing.
        /// </summary>
        public bool CanUserEditName => ActiveVCardViewModel.EntityType == VCardViewModelType.ExternalContact;

        public bool IsCreationMode => currentMode_ == RequestedMode.AddVCard;

        /// <summary>
        /// This and the next three wrappers write straight into the active contact and also raise
        /// IsSavePossible so the save state is re-evaluated on every keystroke.
        /// </summary>
        public string VCardDisplayName
        {
            get => activeVCardViewModel_.DisplayName;
            set
            {
                activeVCardViewModel_.DisplayName = value;
                OnPropertyChanged(nameof(VCardDisplayName));
                OnPropertyChanged(nameof(IsSavePossible));
            }
        }
        
        public string PhoneNumber
        {
            get => activeVCardViewModel_.CallNumber;
            set
            {
                activeVCardViewModel_.CallNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
                OnPropertyChanged(nameof(IsSavePossible));
            }
        }
        
        public string Note
        {
            get => activeVCardViewModel_.Comment;
            set
            {
                activeVCardViewModel_.Comment = value;
                OnPropertyChanged(nameof(Note));
                OnPropertyChanged(nameof(IsSavePossible));
            }
        }

        public bool IsFavoriteContact
        {
            get => activeVCardViewModel_.IsFavorite;
            set
            {
                activeVCardViewModel_.IsFavorite = value;
                OnPropertyChanged(nameof(IsFavoriteContact));
                OnPropertyChanged(nameof(IsSavePossible));
            }
        }

        public bool IsCustomJingleEnabled
        {
            get => isCustomJingleEnabled_;
            set
            {
                SetProperty(ref isCustomJingleEnabled_, value);
                // Enabling picks the first available jingle and disabling sets an empty string;
                // DetectChanges ignores the selection while disabled, so that empty string alone
                // is not seen as an edit.
                SelectedCustomJingle = value ? AvailableJingles.FirstOrDefault() : string.Empty;
            }
        }

        public string SelectedCustomJingle
        {
            get => selectedCustomJingle_;
            set
            {
                selectedCustomJingle_ = value;
                OnPropertyChanged(nameof(SelectedCustomJingle));
                OnPropertyChanged(nameof(IsSavePossible));
            }
        }

        public bool IsPlaying
        {
            get => isPlaying_;
            set => SetProperty(ref isPlaying_, value);
        }

        /// <summary>
        /// Example: a contact with name and number where only the note was changed gives true
        /// through the Comment check; clearing the number gives false whatever else changed.
        /// </summary>
        public bool IsSavePossible =>
            !string.IsNullOrEmpty(VCardDisplayName) &&
            !string.IsNullOrEmpty(PhoneNumber) &&
            DetectChanges();

        public bool IsFavoriteEnabled
        {
            get => isFavoriteEnabled_;
            set
            {
                isFavoriteEnabled_ = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
            }
        }

        public override void PageOpening()
        {
            // Re-read on every opening so a changed favorites setting shows the next time the page
            // appears.
            IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;
        }

        public override void PageClosing(bool isShutDown = false)
        {
            // Ordinary closes keep the subscriptions because the same instance is reused for the
            // next SetActiveVCard; only shutdown detaches them.
            if (!isShutDown)
            {
                return;
            }

            vCardHandler_.VCardCrudOperationExecuted -= VCardHandler_VCardCrudOperationExecuted;
            audioReplayHandler_.SettingsRingToneJingleReplayFinished -= AudioReplayHandler_SettingsRingToneJingleReplayFinished;
        }

        public void SetActiveVCard(RequestedMode mode, VCardViewModel vCardViewModel)
        {
            currentMode_ = mode;
            // Disabling clears the selection to an empty string, and the next line restores the
            // first jingle, so add mode shows a default choice while the jingle stays off.
            IsCustomJingleEnabled = false;
            SelectedCustomJingle = AvailableJingles.FirstOrDefault();

            if (currentMode_ == RequestedMode.AddVCard)
            {
                ContactHeadlineText = Gu.Localization.Translator<UIStrings>.Translate("CreateNewParticipant", Gu.Localization.Translator.CurrentCulture);
                Logger.Info("Creating new external contact.");
            }
            else
            {
                ContactHeadlineText = $"{Gu.Localization.Translator<UIStrings>.Translate("EditParticipant", Gu.Localization.Translator.CurrentCulture)} ({vCardViewModel.DisplayName})";
                Logger.Info("Modifying contact '{0}' [{1}]", vCardViewModel.DisplayName, vCardViewModel.CallNumber);

                // Looks up an existing mapping by call number for direct calls; on success,
                // enabling first selects the first jingle and the mapping's own name then
                // overrides it.
                var ringToneMappingResult = audioReplayHandler_.ResolveJingle(vCardViewModel.CallNumber, CallHandler.CallType.Direct);
                if (ringToneMappingResult.IsSuccess)
                {
                    IsCustomJingleEnabled = true;
                    SelectedCustomJingle = ringToneMappingResult.Value.JingleName;
                }
            }

            // Captured after the jingle setup above, so the baseline already includes any
            // preloaded mapping.
            originalVCardViewModel_ = new VCardViewModel(vCardViewModel);
            ActiveVCardViewModel = vCardViewModel;
            originalIsCustomJingleEnabled_ = isCustomJingleEnabled_;
            originalSelectedCustomJingle_ = selectedCustomJingle_;

            // These properties read through the newly bound contact and raise nothing when it is
            // replaced, so they are raised here explicitly.
            OnPropertyChanged(nameof(CanUserEditName));
            OnPropertyChanged(nameof(IsCreationMode));
            OnPropertyChanged(nameof(VCardDisplayName));
            OnPropertyChanged(nameof(PhoneNumber));
            OnPropertyChanged(nameof(Note));
            OnPropertyChanged(nameof(IsFavoriteContact));
        }

        protected virtual void OnAddUpdatePageCloseRequested(AddUpdatePageRequestedEventArgs e)
        {
            AddUpdatePageCloseRequested?.Invoke(this, e);
        }

        private void ExecuteCancelEditCommand()
        {
            // Edits went directly into the passed contact, so the baseline is handed back to it
            // before closing; the third argument is true, the slot the CRUD handler fills with
            // HasFailed.
            ActiveVCardViewModel.Update(originalVCardViewModel_);

            OnAddUpdatePageCloseRequested(AddUpdatePageRequestedEventArgs.Create(currentMode_, activeVCardViewModel_,
                true));
        }

        private void ExecuteApplyEditCommand()
        {
            // The command was built without a can-execute predicate, so the save rule is enforced
            // here.
            if (!IsSavePossible)
            {
                return;
            }

            if (currentMode_ == RequestedMode.AddVCard)
            {
                // The page does not close here; VCardCrudOperationExecuted raises the close
                // request when the handler reports back.
                vCardHandler_.CreateVCard(activeVCardViewModel_);
                if (!IsCustomJingleEnabled)
                {
                    return;
                }

                // Mappings are keyed by the session's EntityId and the contact's call number.
                var mapping = new RingToneMapping(sessionData_.EntityId, activeVCardViewModel_.CallNumber, selectedCustomJingle_);
                var updated = audioReplayHandler_.AddOrUpdateUniqueRingToneMapping(mapping);
                if (updated.IsFailure)
                {
                    Logger.Warn("Encountered a problem while trying to create a new custom ringtone mapping.");
                }
            }
            else if (currentMode_ == RequestedMode.UpdateVCard)
            {
                vCardHandler_.UpdateVCard(activeVCardViewModel_);
                // Looks up the mapping by the call number as it stands after editing.
                var ringToneMappingResult = audioReplayHandler_.ResolveJingle(activeVCardViewModel_.CallNumber, CallHandler.CallType.Direct);
                // Three cases when enabled: no mapping gives a new one; a mapping with a different
                // name is renamed in place; a mapping with the same name leaves jingleToUpdate
                // null and nothing is written.
                if (IsCustomJingleEnabled)
                {
                    RingToneMapping jingleToUpdate = null;
                    if (ringToneMappingResult.IsFailure)
                    {
                        Logger.Debug("No previous instance of a custom jingle detected, creating one.");
                        jingleToUpdate = new RingToneMapping(sessionData_.EntityId, activeVCardViewModel_.CallNumber, selectedCustomJingle_);
                    }

                    if (ringToneMappingResult.IsSuccess && ringToneMappingResult.Value.JingleName != selectedCustomJingle_)
                    {
                        Logger.Debug("Selected jingles differ, mark for update.");
                        jingleToUpdate = ringToneMappingResult.Value;
                        jingleToUpdate.JingleName = selectedCustomJingle_;
                    }

                    if (jingleToUpdate == null)
                    {
                        return;
                    }

                    var updated = audioReplayHandler_.AddOrUpdateUniqueRingToneMapping(jingleToUpdate);
                    if (updated.IsFailure)
                    {
                        Logger.Warn("Encountered a problem while trying to create or update a custom jingle. [{0}]", updated.Error);
                    }
                }
                else
                {
                    // Disabled: an existing mapping is deleted, and without one there is nothing
                    // to do.
                    if (ringToneMappingResult.IsFailure)
                    {
                        return;
                    }

                    var deleted = audioReplayHandler_.DeleteUniqueRingToneMapping(ringToneMappingResult.Value);
                    if (deleted.IsFailure)
                    {
                        Logger.Warn("Encountered a problem while trying to remove a custom jingle. [{0}]", deleted.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first field that differs from the baseline; the custom image is
        /// compared byte by byte, the cast selecting LINQ's SequenceEqual.
        /// </summary>
        private bool DetectChanges()
        {
            if (originalVCardViewModel_.DisplayName != activeVCardViewModel_.DisplayName)
            {
                return true;
            }

            if (originalVCardViewModel_.CallNumber != activeVCardViewModel_.CallNumber)
            {
                return true;
            }

            if (originalVCardViewModel_.Comment != activeVCardViewModel_.Comment)
            {
                return true;
            }

            if (originalIsCustomJingleEnabled_ != isCustomJingleEnabled_)
            {
                return true;
            }

            // Example: baseline disabled, user enables and the setter picks the first jingle; the
            // enabled check above already returned true, and this line only matters when both
            // states are enabled.
            if (isCustomJingleEnabled_ && originalSelectedCustomJingle_ != selectedCustomJingle_)
            {
                return true;
            }

            if (originalVCardViewModel_.IsFavorite != activeVCardViewModel_.IsFavorite)
            {
                return true;
            }

            if (!((IEnumerable<byte>)originalVCardViewModel_.CustomImage)
                .SequenceEqual(activeVCardViewModel_.CustomImage))
            {
                return true;
            }

            return false;
        }

        private void ExecutePlayStopCommand(string selectedJingle)
        {
            // IsPlaying is not cleared on stop; only the replay-finished handler resets it.
            if (IsPlaying)
            {
                audioReplayHandler_.StopSettingsRingToneJingle();
            }
            else
            {
                IsPlaying = true;
                audioReplayHandler_.PlaySettingsRingToneJingle(selectedJingle);
            }
        }

        private void AudioReplayHandler_SettingsRingToneJingleReplayFinished(object sender, EventArgs e)
        {
            // Queues the reset on the page's dispatcher so the bound property changes on that
            // thread.
            Dispatcher.InvokeAsync(() => { IsPlaying = false; });
        }

        private void VCardHandler_VCardCrudOperationExecuted(object sender, VCardCrudOperationExecutedEventArgs e)
        {
            // Any CRUD event from the handler closes the page, carrying the handler's view model
            // and its failure flag.
            OnAddUpdatePageCloseRequested(AddUpdatePageRequestedEventArgs.Create(currentMode_, e.ViewModel, e.HasFailed));
        }
    }
}
