/*
 * Keeps a bound list of voicemail journal entries in step with the journal handler, plays a chosen
 * message and offers call and delete actions on entries. PageWillBeOpened rebuilds the list and
 * subscribes to journal, download and playback events, and every handler re-posts itself to the
 * Dispatcher when raised off its thread. Playing a message either stops the current playback,
 * replays a file already written for that entry's key, or requests a download whose completion
 * writes the WAV into the temp folder, records its path in messageFileTracker and starts playback.
 * That tracker and downloadingVoicemailKey are the state shared between the play command and the
 * download completion; the tracker is emptied on each page open and close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.FileHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;

namespace Tallavel.Access.Commons.Journal.ViewModels;

public class JournalVoiceModeViewModel : PageViewModelBase
{
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    private readonly IApplicationStateHandler applicationStateHandler;
    private readonly ICallHandler callHandler;
    private readonly IContactHandler contactHandler;
    private readonly IFileHandler fileHandler;
    private readonly IJournalHandler journalHandler;
    /// <summary>
    /// Maps an entry's Key to the full path of its WAV file in the temp folder; only
    /// WriteStreamToDisk adds to it, and only after the file was written without an exception.
    /// </summary>
    private readonly Dictionary<string, string> messageFileTracker = [];
    private readonly ISettingsHandler settingsHandler;
    private readonly IVoicemailAudioHandler voicemailAudioHandler;
    private ObservableCollection<TallavelContextMenuItem<VoicemailJournalEntryViewModel>> contextActions;
    /// <summary>
    /// Starts true and gates both building the context menu and executing its items.
    /// </summary>
    private bool contextMenuEnabled = true;
    private VoicemailJournalEntryViewModel selectedVoicemailJournalEntry;
    /// <summary>
    /// Key of the most recently requested download; the completion handler reads this field, not
    /// the event data, to decide under which key the downloaded file is stored, and a newer request
    /// replaces it.
    /// </summary>
    private string downloadingVoicemailKey;
    /// <summary>
    /// Multi-selection from the view; whenever it is non-null it takes precedence over
    /// SelectedVoicemailJournalEntry in OnRemoveCommand and CanRemove.
    /// </summary>
    private IList selectedVoicemailJournalEntryList;
    private TimeSpan takenTime;
    private ObservableCollection<VoicemailJournalEntryViewModel> voicemailJournalList;

    /// <summary>
    /// Both arguments are checked for null, the handlers are created from the factory, and the
    /// shortcut event is subscribed for the object's whole lifetime, being removed only in Dispose;
    /// journal, download and playback events are subscribed later, when the page opens.
    /// </summary>
    public JournalVoiceModeViewModel(
        IBusinessHandlerFactory businessHandlerFactory,
        IApplicationStateHandler applicationStateHandler)
    {
        if (businessHandlerFactory == null)
        {
            throw new ArgumentNullException(nameof(businessHandlerFactory));
        }

        if (applicationStateHandler == null)
        {
            throw new ArgumentNullException(nameof(applicationStateHandler));
        }

        contactHandler = businessHandlerFactory.CreateContactHandler();
        journalHandler = businessHandlerFactory.CreateJournalHandler();
        callHandler = businessHandlerFactory.CreateCallHandler();
        fileHandler = businessHandlerFactory.CreateFileHandler();
        voicemailAudioHandler = businessHandlerFactory.CreateVoicemailAudioHandler();
        this.applicationStateHandler = applicationStateHandler;
        settingsHandler = businessHandlerFactory.CreateSettingsHandler();

        applicationStateHandler.ShortcutItemSelectedEvent += ShortcutItemSelectedEventHandler;
        ContextActionsOpeningCommand = new RelayCommand(OnContextActionsOpeningCommand);
        RowDoubleClickCommand = new RelayCommand(OnRowDoubleClicked);
        PlayCommand = new RelayCommand(ExecutePlayCommand);
        // CanRemove decides availability, so the command is enabled whenever a multi-selection
        // list exists or a single entry is selected.
        RemoveCommand = new RelayCommand(OnRemoveCommand, CanRemove);
    }

    public override string DisplayName => nameof(JournalVoiceModeViewModel);

    public ObservableCollection<TallavelContextMenuItem<VoicemailJournalEntryViewModel>> ContextActions
    {
        get => contextActions;
        private set
        {
            if (Equals(ContextActions, value))
            {
                return;
            }

            contextActions = value;
            OnPropertyChanged(nameof(ContextActions));
        }
    }

    public ObservableCollection<VoicemailJournalEntryViewModel> VoicemailJournalList
    {
        get => voicemailJournalList;
        private set
        {
            if (Equals(VoicemailJournalList, value))
            {
                return;
            }

            voicemailJournalList = value;
            OnPropertyChanged(nameof(VoicemailJournalList));
        }
    }

    /// <summary>
    /// The setter raises ContextMenuEnabled, then stops playback and updates the call handler's
    /// contact selection through OnSelectedVoicemailJournalEntryChanged, and only then announces
    /// the new selection.
    /// </summary>
    public VoicemailJournalEntryViewModel SelectedVoicemailJournalEntry
    {
        get => selectedVoicemailJournalEntry;
        set
        {
            if (Equals(selectedVoicemailJournalEntry, value))
            {
                return;
            }

            selectedVoicemailJournalEntry = value;
            OnPropertyChanged(nameof(ContextMenuEnabled));
            OnSelectedVoicemailJournalEntryChanged();
            OnPropertyChanged(nameof(SelectedVoicemailJournalEntry));
        }
    }

    public IList SelectedVoicemailJournalEntryList
    {
        get => selectedVoicemailJournalEntryList;
        set
        {
            if (Equals(selectedVoicemailJournalEntryList, value))
            {
                return;
            }

            selectedVoicemailJournalEntryList = value;
            OnPropertyChanged(nameof(SelectedVoicemailJournalEntryList));
        }
    }

    public virtual bool ContextMenuEnabled
    {
        get => contextMenuEnabled;
        set
        {
            if (contextMenuEnabled == value)
            {
                return;
            }

            contextMenuEnabled = value;
            OnPropertyChanged(nameof(ContextMenuEnabled));
        }
    }

    public TimeSpan TakenTime
    {
        get => takenTime;
        set
        {
            if (TimeSpan.Equals(takenTime, value))
            {
                return;
            }

            takenTime = value;
            OnPropertyChanged(nameof(TakenTime));
        }
    }

    /// <summary>
    /// No backing field, so nothing here raises change notifications on its own; PlayVoiceMessage,
    /// PlaybackFinished and selection changes raise IsPlaying by hand.
    /// </summary>
    public bool IsPlaying => voicemailAudioHandler.PlaybackActive;

    public ICommand RowDoubleClickCommand { get; }

    public ICommand ContextActionsOpeningCommand { get; }

    public ICommand PlayCommand { get; }

    public ICommand RemoveCommand { get; }

    /// <summary>
    /// Passes straight through to the audio handler; the comparison reads the handler's current
    /// volume, so setting an equal value raises no notification.
    /// </summary>
    public int CurrentVolume
    {
        get => voicemailAudioHandler.PlaybackVolume;
        set
        {
            if (CurrentVolume == value)
            {
                return;
            }

            voicemailAudioHandler.PlaybackVolume = value;
            OnPropertyChanged(nameof(CurrentVolume));
        }
    }

    public override bool IsValid()
    {
        return true;
    }

    /// <summary>
    /// Empties the file cache, rebuilds the list and event subscriptions, records the time of this
    /// visit in the user settings and saves them, then clears the journal handler's
    /// missed-voicemail flag.
    /// </summary>
    public override void PageWillBeOpened()
    {
        base.PageWillBeOpened();
        messageFileTracker.Clear();
        InitVoicemailJournalListHandling();
        settingsHandler.UserSettings.LastVoicemailUpdate = DateTime.Now;
        settingsHandler.Save(AvailableSetting.User);
        journalHandler.MissedVoiceMailsAvailable = false;
    }

    /// <summary>
    /// On the Dispatcher thread ReleaseVoicemailJournalListHandling only clears the list; the event
    /// subscriptions stay until the next InitVoicemailJournalListHandling removes and re-adds them.
    /// </summary>
    public override void PageWillBeClosed()
    {
        base.PageWillBeClosed();
        messageFileTracker.Clear();
        ReleaseVoicemailJournalListHandling();
    }

    /// <summary>
    /// Playback and download handlers are detached before StopPlayback and the Dispose calls, so no
    /// handler of this object runs on events raised while they shut down.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            applicationStateHandler.ShortcutItemSelectedEvent -= ShortcutItemSelectedEventHandler;
            ReleaseVoicemailJournalListHandling();
            voicemailAudioHandler.PlaybackFinished -= VoicemailAudioHandler_PlaybackFinished;
            voicemailAudioHandler.PlaybackPositionChanged -= VoicemailAudioHandler_PlaybackPositionChanged;
            voicemailAudioHandler.StopPlayback();
            voicemailAudioHandler.Dispose();
            fileHandler.FileDownloadCompleted -= FileHandler_FileDownloadCompleted;
            fileHandler.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the set to delete: a non-null multi-selection list wins even when empty, in which
    /// case nothing is collected, the single selection is ignored and only a warning is logged;
    /// every list item must be a VoicemailJournalEntryViewModel or the foreach cast throws.
    /// </summary>
    private void OnRemoveCommand(object parameter)
    {
        var selectedCalls = new Collection<BaseJournalEntry>();
        if (SelectedVoicemailJournalEntryList != null)
        {
            foreach (VoicemailJournalEntryViewModel jev in SelectedVoicemailJournalEntryList)
            {
                selectedCalls.Add(jev);
            }
        }
        else if (SelectedVoicemailJournalEntry != null)
        {
            selectedCalls.Add(SelectedVoicemailJournalEntry);
        }

        if (selectedCalls.Any())
        {
            journalHandler.DeleteJournalEntry(selectedCalls.ToArray());
        }
        else
        {
            logger.Warn("No voice messages selected, unable to delete anything.");
        }
    }

    /// <summary>
    /// Only VoicemailReceived shortcuts are handled; the entry whose Id matches becomes selected,
    /// and when none matches FirstOrDefault yields null, which clears the selection and through the
    /// setter stops playback.
    /// </summary>
    private void ShortcutItemSelectedEventHandler(object sender, TShortcutItemSelectedEventArgs e)
    {
        if (e.ShortcutItem.NotificationType != Tallavel.Access.ControlLibrary.Other.ShortcutType.VoicemailReceived)
        {
            return;
        }

        if (VoicemailJournalList == null)
        {
            return;
        }

        VoicemailJournalEntryViewModel voicemailJournalEntry = VoicemailJournalList.FirstOrDefault(cl => cl.Id.Equals(e.ShortcutItem.Id));
        SelectedVoicemailJournalEntry = voicemailJournalEntry;
    }

    /// <summary>
    /// The parameter must be a VoicemailJournalEntryViewModel. Any active playback is stopped,
    /// whichever entry it belongs to, so the command toggles; otherwise a cached file is played at
    /// once, or a download is requested and playback starts later in
    /// FileHandler_FileDownloadCompleted.
    /// </summary>
    private void ExecutePlayCommand(object parameter)
    {
        VoicemailJournalEntryViewModel entry = (VoicemailJournalEntryViewModel)parameter;
        if (voicemailAudioHandler.PlaybackActive)
        {
            logger.Debug("Stopping replay of '{0}'", entry.FileName);
            voicemailAudioHandler.StopPlayback();
            return;
        }

        if (messageFileTracker.ContainsKey(entry.Key))
        {
            logger.Debug("The message has already been downloaded, starting playback of clone.");
            PlayVoiceMessage(messageFileTracker[entry.Key]);
            return;
        }

        logger.Debug("A local copy of '{0}' does not exist, downloading it now", entry.FileName);
        downloadingVoicemailKey = entry.Key;
        fileHandler.DownloadFile(SupportedDownload.Voicemail, entry.SystemId, entry.FileName);
    }

    /// <summary>
    /// Runs only on the Dispatcher thread, re-posting itself with the same arguments otherwise; a
    /// successful download is written under the last requested key using e.File as the file name,
    /// and nothing plays when that key is null or the write fails.
    /// </summary>
    private void FileHandler_FileDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            if (!e.WasSuccessful)
            {
                logger.Warn("Encountered an error while trying to download the file.");
            }
            else
            {
                logger.Debug("Download of voicemail '{0}' successful, adding it to the cache", e.File);
                string key = downloadingVoicemailKey;
                if (key != null && WriteStreamToDisk(key, e.File, e.Content))
                {
                    PlayVoiceMessage(messageFileTracker[key]);
                }
            }
        }
        else
        {
            Dispatcher.BeginInvoke(FileHandler_FileDownloadCompleted, sender, e);
        }
    }

    /// <summary>
    /// TakenTime is announced together with IsPlaying so a bound progress display refreshes when
    /// playback begins.
    /// </summary>
    private void PlayVoiceMessage(string wavFilePath)
    {
        logger.Info("Starting playback of voicemail.");
        voicemailAudioHandler.StartPlayback(wavFilePath);
        OnPropertyChanged(nameof(IsPlaying));
        OnPropertyChanged(nameof(TakenTime));
    }

    /// <summary>
    /// The command parameter is ignored; the selected entry's number is dialed only when the call
    /// handler reports that a call is possible.
    /// </summary>
    private void OnRowDoubleClicked(object param)
    {
        if (SelectedVoicemailJournalEntry == null)
        {
            return;
        }

        if (callHandler.CanCall())
        {
            callHandler.Dial(SelectedVoicemailJournalEntry.SystemId, SelectedVoicemailJournalEntry.CallNumber);
        }
    }

    /// <summary>
    /// Detaches all four handlers first so that opening the page again does not subscribe them
    /// twice.
    /// </summary>
    private void InitVoicemailJournalListHandling()
    {
        logger.Trace("Initializing voicemail listing");
        journalHandler.VoiceMailJournalEntriesUpdated -= JournalHandlerVoiceMailJournalEntriesUpdated;
        voicemailAudioHandler.PlaybackFinished -= VoicemailAudioHandler_PlaybackFinished;
        voicemailAudioHandler.PlaybackPositionChanged -= VoicemailAudioHandler_PlaybackPositionChanged;
        fileHandler.FileDownloadCompleted -= FileHandler_FileDownloadCompleted;

        // The list is replaced by a new empty collection before the diff below, so every current
        // journal entry lands in the add set and the remove and update sets come out empty; with
        // three entries held by the journal handler that means 3 added, 0 removed, 0 updated. Key
        // matching is case-insensitive.
        VoicemailJournalList = [];
        ContextActions = [];

        VoicemailJournalEntryViewModel[] voicemailJournalEntriesToAdd = journalHandler.CurrentVoiceMailJournalEntries
            .Where(c => !VoicemailJournalList.Any(d => d.Key.Equals(c.Key, StringComparison.InvariantCultureIgnoreCase)))
            .ToArray();

        VoicemailJournalEntryViewModel[] voicemailJournalEntriesToRemove = VoicemailJournalList
            .Where(c => !journalHandler.CurrentVoiceMailJournalEntries.Any(d => d.Key.Equals(c.Key, StringComparison.InvariantCultureIgnoreCase)))
            .ToArray();

        VoicemailJournalEntryViewModel[] voicemailJournalEntriesToUpdate = VoicemailJournalList
            .Where(
                c =>
                    journalHandler.CurrentVoiceMailJournalEntries.Any(
                        d =>
                            c.Key.Equals(d.Key, StringComparison.InvariantCultureIgnoreCase) &&
                            !c.IsUnacknowledged.Equals(d.IsUnacknowledged))
            )
            .ToArray();

        foreach (VoicemailJournalEntryViewModel voicemailJournalEntry in voicemailJournalEntriesToAdd)
        {
            AddVoicemailJournalEntryViewModel(voicemailJournalEntry);
        }

        foreach (VoicemailJournalEntryViewModel voicemailJournalEntry in voicemailJournalEntriesToRemove)
        {
            VoicemailJournalList.Remove(voicemailJournalEntry);
        }

        foreach (VoicemailJournalEntryViewModel voicemailJournalEntry in voicemailJournalEntriesToUpdate)
        {
            int voicemailJournalEntryIndex = VoicemailJournalList.IndexOf(voicemailJournalEntry);
            if (voicemailJournalEntryIndex >= 0)
            {
                VoicemailJournalList[voicemailJournalEntryIndex].IsUnacknowledged = voicemailJournalEntry.IsUnacknowledged;
            }
        }

        // The audio handler is initialised before its events are subscribed again.
        voicemailAudioHandler.Init();

        fileHandler.FileDownloadCompleted += FileHandler_FileDownloadCompleted;
        journalHandler.VoiceMailJournalEntriesUpdated += JournalHandlerVoiceMailJournalEntriesUpdated;
        voicemailAudioHandler.PlaybackFinished += VoicemailAudioHandler_PlaybackFinished;
        voicemailAudioHandler.PlaybackPositionChanged += VoicemailAudioHandler_PlaybackPositionChanged;
    }

    /// <summary>
    /// At the end of playback TakenTime is set to the selected entry's full Length, or zero with no
    /// selection, so the progress shows as complete.
    /// </summary>
    private void VoicemailAudioHandler_PlaybackFinished(object sender, EventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            TakenTime = SelectedVoicemailJournalEntry?.Length ?? TimeSpan.Zero;
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(TakenTime));
        }
        else
        {
            Dispatcher.BeginInvoke(VoicemailAudioHandler_PlaybackFinished, sender, e);
        }
    }

    /// <summary>
    /// Off the Dispatcher thread the journal, download and playback handlers are detached there and
    /// then, and the method re-posts itself; the re-posted call clears the list on the Dispatcher
    /// thread.
    /// </summary>
    private void ReleaseVoicemailJournalListHandling()
    {
        if (Dispatcher.CheckAccess())
        {
            logger.Trace("Releasing voicemail listing");
            VoicemailJournalList?.Clear();
        }
        else
        {
            journalHandler.VoiceMailJournalEntriesUpdated -= JournalHandlerVoiceMailJournalEntriesUpdated;
            fileHandler.FileDownloadCompleted -= FileHandler_FileDownloadCompleted;
            voicemailAudioHandler.PlaybackFinished -= VoicemailAudioHandler_PlaybackFinished;
            voicemailAudioHandler.PlaybackPositionChanged -= VoicemailAudioHandler_PlaybackPositionChanged;
            Dispatcher.BeginInvoke(ReleaseVoicemailJournalListHandling);
        }
    }

    /// <summary>
    /// Contains uses the view model's equality, so an entry already present is not added a second
    /// time.
    /// </summary>
    private void AddVoicemailJournalEntryViewModel(VoicemailJournalEntryViewModel voicemailJournalEntry)
    {
        if (VoicemailJournalList.Contains(voicemailJournalEntry))
        {
            return;
        }

        VoicemailJournalList.Add(voicemailJournalEntry);
    }

    /// <summary>
    /// Applies an update batch in order: additions skip duplicates, deletions use Remove, and
    /// updated entries are found with IndexOf and only have IsUnacknowledged copied onto the
    /// element already in the list; entries not found are ignored.
    /// </summary>
    private void JournalHandlerVoiceMailJournalEntriesUpdated(object sender, ListUpdatedEventArgs<VoicemailJournalEntryViewModel> e)
    {
        if (Dispatcher.CheckAccess())
        {
            logger.Debug("VoicemailJournalList update received.");
            logger.Trace("Adding '{0}' VoicemailJournalEntryViewModels", e.AddedItems.Count);
            foreach (VoicemailJournalEntryViewModel vjem in e.AddedItems)
            {
                AddVoicemailJournalEntryViewModel(vjem);
            }

            logger.Trace("Removing '{0}' VoicemailJournalEntryViewModels", e.DeletedItems.Count);
            foreach (VoicemailJournalEntryViewModel vjem in e.DeletedItems)
            {
                VoicemailJournalList.Remove(vjem);
            }

            foreach (VoicemailJournalEntryViewModel vjem in e.UpdatedItems)
            {
                int voicemailJournalEntryIndex = VoicemailJournalList.IndexOf(vjem);
                if (voicemailJournalEntryIndex >= 0)
                {
                    VoicemailJournalList[voicemailJournalEntryIndex].IsUnacknowledged = vjem.IsUnacknowledged;
                }
            }
        }
        else
        {
            Dispatcher.BeginInvoke(JournalHandlerVoiceMailJournalEntriesUpdated, sender, e);
        }
    }

    /// <summary>
    /// The menu is cleared before the parameter check, so a right-click on something other than an
    /// entry leaves an empty menu rather than one built for an earlier entry. Call is offered only
    /// while a call is possible and Delete always, and both items share one command whose handler
    /// expects the menu item itself as its parameter.
    /// </summary>
    private void OnContextActionsOpeningCommand(object parameter)
    {
        if (!ContextMenuEnabled)
        {
            return;
        }

        ContextActions.Clear();

        if (parameter is not VoicemailJournalEntryViewModel item)
        {
            return;
        }

        string caption;
        RelayCommand contextMenuClickCommand = new(ContextMenuExecuteCommandHandler);

        if (callHandler.CanCall())
        {
            caption = Translator<UIStrings>.Translate("Call", Translator.CurrentCulture);
            ContextActions.Add(new TallavelContextMenuItem<VoicemailJournalEntryViewModel>(
                ContextAction.Call,
                caption,
                contextMenuClickCommand, item));
        }

        caption = Translator<UIStrings>.Translate("DeleteMessage", Translator.CurrentCulture);
        ContextActions.Add(new TallavelContextMenuItem<VoicemailJournalEntryViewModel>(
            ContextAction.DeleteJournalEntry,
            caption,
            contextMenuClickCommand, item));
    }

    /// <summary>
    /// ContextMenuEnabled and CanCall are checked again at click time, so a call that became
    /// impossible after the menu was built is not dialed.
    /// </summary>
    private void ContextMenuExecuteCommandHandler(object parameter)
    {
        if (!ContextMenuEnabled || parameter is not TallavelContextMenuItem<VoicemailJournalEntryViewModel> contextMenuItem)
        {
            return;
        }

        if (contextMenuItem.ContextItems.Key == ContextAction.Call)
        {
            if (!callHandler.CanCall())
            {
                return;
            }

            callHandler.Dial(contextMenuItem.Item.SystemId, contextMenuItem.Item.CallNumber);
        }
        else if (contextMenuItem.ContextItems.Key.Equals(ContextAction.DeleteJournalEntry))
        {
            // Deletes only the entry the menu was built for, regardless of any multi-selection.
            journalHandler.DeleteJournalEntry(contextMenuItem.Item);
        }
    }

    /// <summary>
    /// Returns true for any non-null multi-selection list, even an empty one, or for a single
    /// selected entry.
    /// </summary>
    private bool CanRemove(object parameter)
    {
        bool result = false;
        if (SelectedVoicemailJournalEntryList != null)
        {
            result = true;
        }
        else if (SelectedVoicemailJournalEntry != null)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// TakenTime is replaced only when the Seconds component differs, which is the 0–59 part rather
    /// than total seconds: 00:01:05.3 and 00:01:05.9 count as equal, and so do 00:00:05 and
    /// 00:01:05. A TakenTime notification is raised on every event either way.
    /// </summary>
    private void VoicemailAudioHandler_PlaybackPositionChanged(object sender, EventArgs e)
    {
        if (Dispatcher.CheckAccess())
        {
            if (TakenTime.Seconds != voicemailAudioHandler.PlaybackPosition.Seconds)
            {
                TakenTime = voicemailAudioHandler.PlaybackPosition;
            }

            OnPropertyChanged(nameof(TakenTime));
        }
        else
        {
            Dispatcher.BeginInvoke(VoicemailAudioHandler_PlaybackPositionChanged, sender, e);
        }
    }

    /// <summary>
    /// Any playback is stopped first. While the call handler's CallList is empty, the contact with
    /// the same SystemId and a case-insensitively equal CallNumber becomes the call handler's
    /// selected contact as a Journal selection, or the selection is cleared to None; then position
    /// and volumes are reset and announced.
    /// </summary>
    private void OnSelectedVoicemailJournalEntryChanged()
    {
        if (voicemailAudioHandler.PlaybackActive)
        {
            voicemailAudioHandler.StopPlayback();
        }

        if (SelectedVoicemailJournalEntry != null && !callHandler.CallList.Any())
        {
            ContactViewModel contact = contactHandler.CurrentContacts.FirstOrDefault(x =>
                x.SystemId.Equals(SelectedVoicemailJournalEntry.SystemId) &&
                x.CallNumber.Equals(SelectedVoicemailJournalEntry.CallNumber, StringComparison.InvariantCultureIgnoreCase));

            if (contact != null)
            {
                callHandler.CurrentSelectionType = SelectionType.Journal;
                callHandler.SelectedContact = contact;
            }
            else
            {
                callHandler.SelectedContact = null;
                callHandler.CurrentSelectionType = SelectionType.None;
            }
        }

        TakenTime = TimeSpan.Zero;
        voicemailAudioHandler.ResetVolumes();
        OnPropertyChanged(nameof(IsPlaying));
        OnPropertyChanged(nameof(CurrentVolume));
        OnPropertyChanged(nameof(TakenTime));
    }

    /// <summary>
    /// A key already in the tracker returns true without touching the disk. Otherwise the file name
    /// is resolved inside the temp folder and rejected unless the full path starts with that folder
    /// and is longer than it: with a temp folder of C:\Temp\ a name of ..\a.wav resolves to
    /// C:\a.wav and is refused.
    /// </summary>
    private bool WriteStreamToDisk(string id, string fileName, Stream content)
    {
        bool hasBeenSuccessful = false;

        if (messageFileTracker.ContainsKey(id))
        {
            hasBeenSuccessful = true;
        }
        else
        {
            string tempFolder = Path.GetFullPath(Path.GetTempPath());
            string wavFilePath = Path.GetFullPath(Path.Combine(tempFolder, fileName));
            if (!wavFilePath.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase) ||
                wavFilePath.Length <= tempFolder.Length)
            {
                logger.Warn("The voicemail file name does not resolve to a location inside the temporary folder.");
                return false;
            }

            // The stream is rewound because it may already have been read up to its end; this
            // requires a seekable stream.
            content.Seek(0, SeekOrigin.Begin);
            try
            {
                using (FileStream filestream = new(wavFilePath, FileMode.OpenOrCreate))
                {
                    content.CopyTo(filestream);
                    filestream.Flush();
                }

                // The path is recorded only after the copy completes; on an exception playback is
                // stopped and false is returned, so the completion handler plays nothing.
                messageFileTracker.Add(id, wavFilePath);
                hasBeenSuccessful = true;
            }
            catch (Exception e)
            {
                logger.Warn(e, "Unable to write temporary WAV file to disk.");
                voicemailAudioHandler.StopPlayback();
            }
        }

        return hasBeenSuccessful;
    }
}
