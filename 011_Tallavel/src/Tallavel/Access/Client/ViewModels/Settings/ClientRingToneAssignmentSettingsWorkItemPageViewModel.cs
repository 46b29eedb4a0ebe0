/*
 * Manages ring tone jingle assignments: system mappings shown as they are, and per-contact
 * mappings that can be added, edited, deleted and previewed. On opening it builds the list of
 * contacts that may be targets, then splits the replay handler's mappings into SystemMappings and
 * UniqueMappings. Contact mappings with no number or no matching contact are dropped. Each mapping
 * view model is watched weakly, and a change to its jingle or call number is written back through
 * AddOrUpdateUniqueRingToneMapping. Preview playback goes through the replay handler, whose finish
 * event is subscribed on opening and unsubscribed on closing.
 */
using System;
using Ninject.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
  public sealed class ClientRingToneAssignmentSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
  {
    //+++++++++++++++++++++++++++++++++++++++++
    private readonly IVCardHandler vCardHandler_;
    private readonly IAudioReplayHandler audioReplayHandler_;
    private readonly SessionData sessionData_;
    /// <summary>
    /// Filled on opening; the add command and AddMappingViewModel read it, so they rely on
    /// PageOpening having run first.
    /// </summary>
    private List<VCardViewModel> availableTargetContacts_;
    /// <summary>
    /// Checked by the mapping change handler; while it is true, changes are not written back.
    /// </summary>
    private bool isPageOpening_;

    //-----------------------------------------
    public ClientRingToneAssignmentSettingsWorkItemPageViewModel(
      ILogger logger,
      Dispatcher dispatcher,
      ISessionContainer sessionContainer,
      IAudioReplayHandler audioReplayHandler,
      SessionData sessionData)
      : base(logger, dispatcher)
    {
      vCardHandler_ = sessionContainer.GetVCardHandler();
      audioReplayHandler_ = audioReplayHandler;
      sessionData_ = sessionData;

      PlaySelectedSoundCommand = new SmartRelayCommand<SystemRingToneMappingViewModel>(ExecutePlaySelectedSoundCommand);
      AddMappingCommand = new SmartRelayCommand(ExecuteAddMappingCommand);
      DeleteMappingCommand = new SmartRelayCommand<SystemRingToneMappingViewModel>(ExecuteDeleteMappingCommand);
    }

    public ICommand PlaySelectedSoundCommand { get; }
    public ICommand AddMappingCommand { get; }
    public ICommand DeleteMappingCommand { get; }
    public ICommand RowDoubleClickCommand { get; }
    public ICommand ContextActionsOpeningCommand { get; }

    public override string DisplayName => nameof(ClientRingToneAssignmentSettingsWorkItemPageViewModel);

    public ObservableCollection<SystemRingToneMappingViewModel> SystemMappings { get; } =
      new ObservableCollection<SystemRingToneMappingViewModel>();

    public ObservableCollection<SystemRingToneMappingViewModel> UniqueMappings { get; } =
      new ObservableCollection<SystemRingToneMappingViewModel>();

    public IReadOnlyCollection<string> RingToneJingles => audioReplayHandler_.RingToneJingles;

    public SystemRingToneMappingViewModel SelectedMappingViewModel
    {
      get => selectedMappingViewModel_;
      set
      {
        selectedMappingViewModel_ = value;
        OnPropertyChanged();
      }
    }

    public bool IsPlaying
    {
      get => isPlaying_;
      set
      {
        isPlaying_ = value;
        OnPropertyChanged();
      }
    }

    public bool IsContextMenuEnabled => false;

    private bool isPlaying_;
    private SystemRingToneMappingViewModel selectedMappingViewModel_;

    //-----------------------------------------
    public override void PageOpening()
    {
      // Excludes account-user entries and the entity of the current session, so neither appears as
      // a target.
      availableTargetContacts_ = vCardHandler_.VCards
        .Where(x => x.EntityType != VCardViewModelType.AccountUser && x.EntityId != sessionData_.EntityId)
        .ToList();

      // Both lists are rebuilt from scratch on each opening, so repeated openings do not duplicate
      // rows.
      SystemMappings.Clear();
      UniqueMappings.Clear();
      foreach (var ringToneJingleMapping in audioReplayHandler_.RingToneJingleMappings)
      {
        if (ringToneJingleMapping.TypeMapping == RingToneTypeMapping.Contact)
        {
          if (string.IsNullOrEmpty(ringToneJingleMapping.CallNumber))
          {
            continue;
          }

          // Matched by exact call number, and the first matching contact wins. A mapping whose
          // number matches no available contact is left off the page.
          var vCardViewModel = availableTargetContacts_.FirstOrDefault(x => x.CallNumber == ringToneJingleMapping.CallNumber);
          if (vCardViewModel == null)
          {
            continue;
          }

          AddMappingViewModel(ringToneJingleMapping, false, vCardViewModel);
        }
        else
        {
          AddMappingViewModel(ringToneJingleMapping, true);
        }
      }

      // Added on every opening and removed in PageClosing, so each open/close pair keeps one
      // subscription.
      audioReplayHandler_.SettingsRingToneJingleReplayFinished += AudioReplayHandler_SettingsRingToneJingleReplayFinished;

      isPageOpening_ = false;
    }

    public override void PageClosing(bool isShutDown = false)
    {
      if (audioReplayHandler_ != null)
      {
        audioReplayHandler_.StopSettingsRingToneJingle();
        audioReplayHandler_.SettingsRingToneJingleReplayFinished -= AudioReplayHandler_SettingsRingToneJingleReplayFinished;
      }
    }

    private void ExecutePlaySelectedSoundCommand(SystemRingToneMappingViewModel viewModel)
    {
      // Stops whatever preview was selected before, so only one jingle plays at a time. A null
      // argument therefore just stops playback.
      if (selectedMappingViewModel_ != null)
      {
        selectedMappingViewModel_.IsPlaying = false;
        audioReplayHandler_.StopSettingsRingToneJingle();
      }

      if (viewModel == null)
      {
        return;
      }

      selectedMappingViewModel_ = viewModel;
      // The row is marked playing only when the handler reports success; the replay-finished
      // handler clears the flag later.
      if (audioReplayHandler_.PlaySettingsRingToneJingle(viewModel.JingleName).IsSuccess)
      {
        viewModel.IsPlaying = true;
      }
    }

    private void ExecuteAddMappingCommand()
    {
      // A new mapping starts on the first available contact and the first jingle;
      // RingToneJingles.First throws if there are no jingles.
      var initialVCardViewModel = availableTargetContacts_.FirstOrDefault();
      if (initialVCardViewModel == null)
      {
        Logger.Warn("Initial VCardViewModel not available.");
        return;
      }

      var ringToneMapping = new RingToneMapping(sessionData_.EntityId, initialVCardViewModel.CallNumber, RingToneJingles.First());

      // Only added to UniqueMappings here; it reaches the replay handler once its jingle or call
      // number changes.
      AddMappingViewModel(ringToneMapping, false, initialVCardViewModel);
    }

    private void ExecuteDeleteMappingCommand(SystemRingToneMappingViewModel mappingToDelete)
    {
      // The row is removed only after the handler confirms the delete, so a failed delete leaves
      // it listed.
      var audioReplayActionResult = audioReplayHandler_.DeleteUniqueRingToneMapping(mappingToDelete.RingToneMapping);
      if (audioReplayActionResult.IsSuccess)
      {
        UniqueMappings.Remove(mappingToDelete);
      }
    }

    private void AudioReplayHandler_SettingsRingToneJingleReplayFinished(object sender, EventArgs e)
    {
      if (selectedMappingViewModel_ != null)
      {
        selectedMappingViewModel_.IsPlaying = false;
        // Clears both the row's and the page's playing flags once playback ends.
        IsPlaying = false;
      }
    }

    private void AddMappingViewModel(RingToneMapping mapping, bool isSystemMapping, VCardViewModel selectedVCardViewModel = null)
    {
      SystemRingToneMappingViewModel mappingViewModel;
      if (isSystemMapping)
      {
        mappingViewModel = new SystemRingToneMappingViewModel(mapping);
      }
      else
      {
        // A view over the available contacts, sorted ascending by display name, is handed to the
        // row for its contact choice.
        var contactsView = new CollectionViewSource {Source = availableTargetContacts_}.View;
        contactsView.SortDescriptions.Add(new SortDescription(nameof(VCardViewModel.DisplayName), ListSortDirection.Ascending));
        mappingViewModel = new SystemRingToneMappingViewModel(mapping, contactsView, selectedVCardViewModel);
      }

      (isSystemMapping ? SystemMappings : UniqueMappings).Add(mappingViewModel);

      // Update mappings when relevant properties change
      WeakEventManager<SystemRingToneMappingViewModel, PropertyChangedEventArgs>.AddHandler(
        mappingViewModel,
        nameof(INotifyPropertyChanged.PropertyChanged),
        (sender, args) =>
        {
          if (isPageOpening_)
          {
            return;
          }

          // Only jingle or call number edits are persisted; other property changes, such as
          // IsPlaying, are ignored.
          if (args.PropertyName != nameof(SystemRingToneMappingViewModel.JingleName) &&
              args.PropertyName != nameof(SystemRingToneMappingViewModel.CallNumber))
          {
            return;
          }

          if (sender is SystemRingToneMappingViewModel viewModel)
          {
            // Both system and contact rows are watched by this handler, so an edit to either is
            // saved as a unique mapping.
            audioReplayHandler_.AddOrUpdateUniqueRingToneMapping(viewModel.RingToneMapping);
          }
        });
    }
	}
}
