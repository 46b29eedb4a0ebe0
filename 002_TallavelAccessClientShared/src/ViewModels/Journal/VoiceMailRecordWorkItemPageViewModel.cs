/*
 * Drives the voice mail journal page by listing the handler's records, playing a record through
 * its own playback service, removing selected records and calling a record's number on a
 * double-click. To play a record that has no local file, its content is fetched from the handler
 * and written to a temporary file. If that fails, a download is requested, and the
 * download-completed event later plays whatever record is selected at that time. Handler and
 * playback events are attached in PageOpening and detached in PageClosing, and Dispose detaches
 * them again and disposes the service. IsPlaying and TakenTime are computed from the service and
 * refreshed from its events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using System.IO;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.ClientShared.ViewModels.Journal
{
    public sealed class VoiceMailRecordWorkItemPageViewModel :
            ContextMenuWorkItemPageBaseViewModel<VoiceMailRecordViewModel>, IPreSelectableRecord, IDisposable
    {
        #region Fields

        private readonly IVoiceMailRecordHandler voiceMailRecordHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private readonly ICallHandler callHandler_;
        /// <summary>
        /// Created once per instance in the constructor; closing the page only stops it, and only
        /// Dispose(true) disposes it.
        /// </summary>
        private readonly IPlaybackService playbackService_;
        private readonly SharedData sharedData_;
        
        /// <summary>
        /// Passed by ref to GetVoiceMailContent, so the handler can replace the selected instance
        /// directly, bypassing the property setter and its change notification.
        /// </summary>
        private VoiceMailRecordViewModel selectedVoiceMailRecordViewModel_;
        /// <summary>
        /// Cached volume, pushed to the service by the setter and again at each playback start.
        /// </summary>
        private int currentVolume_;

        private bool isDisposed_;

        #endregion

        #region Constructors

        public VoiceMailRecordWorkItemPageViewModel(ILogger logger, SharedData sharedData, Dispatcher dispatcher,
            ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory, IBusinessLogicServiceFactory businessLogicServiceFactory)
            : base(logger, dispatcher)
        {
            voiceMailRecordHandler_ = sessionContainer.GetVoiceMailRecordHandler();
            callHandler_ = sessionContainer.GetCallHandler();
            contextMenuFactory_ = contextMenuFactory;
            sharedData_ = sharedData;
            
            playbackService_ = businessLogicServiceFactory.CreatePlaybackService();
            playbackService_.TrackPosition = true;
            
            // The remove command is enabled only while both the single selection and the
            // multi-selection list are non-null.
            RemoveVoiceMailRecordsCommand = new SmartRelayCommand(ExecuteRemoveVoiceMailRecordsCommand,
                () => SelectedVoiceMailRecordViewModel != null && SelectedVoiceMailRecords != null);
            
            PlayCommand = new SmartRelayCommand<VoiceMailRecordViewModel>(ExecutePlayCommand);
            RowDoubleClickCommand = new SmartRelayCommand(ExecuteRowDoubleClickCommand);
            IsContextMenuEnabled = true;
        }
        
        #endregion

        #region ICommands

        public ICommand RemoveVoiceMailRecordsCommand { get; }
        public ICommand PlayCommand { get; }

        #endregion

        #region Overrides of WorkItemPageBaseViewModel

        /// <inheritdoc />
        public override string DisplayName => nameof(VoiceMailRecordWorkItemPageViewModel);

        #endregion

        #region Public Properties

        public ObservableCollection<VoiceMailRecordViewModel> VoiceMailRecordList => voiceMailRecordHandler_.VoiceMailRecordList;

        /// <summary>
        /// Holds the selected rows as a non-generic list. On removal each item is cast to
        /// VoiceMailRecordViewModel, so an item of any other type makes Cast throw
        /// InvalidCastException.
        /// </summary>
        public IList SelectedVoiceMailRecords { get; set; }
        
        public VoiceMailRecordViewModel SelectedVoiceMailRecordViewModel
        {
            get => selectedVoiceMailRecordViewModel_;
            // The callback returns early when its two arguments are equal, and otherwise stops a
            // running playback.
            set => SetProperty(ref selectedVoiceMailRecordViewModel_, value, (model, viewModel) =>
            {
                if (Equals(model, viewModel))
                {
                    return;
                }

                if (playbackService_.State == PlaybackState.Playing)
                {
                    playbackService_.StopPlayback();
                }
            });
        }

        public int CurrentVolume
        {
            get => currentVolume_;
            set
            {
                currentVolume_ = value;
                playbackService_.Volume = value;
                OnPropertyChanged(nameof(CurrentVolume));
            }
        }

        public bool IsPlaying => playbackService_.State == PlaybackState.Playing;
        
        /// <summary>
        /// Both properties are computed, so they are refreshed by the manual raises at playback
        /// start and in the playback event handlers; TakenTime is zero whenever nothing is playing.
        /// </summary>
        public TimeSpan TakenTime => IsPlaying ? playbackService_.Position : TimeSpan.Zero;

        #endregion

        #region Overrides of WorkPageViewModel

        /// <inheritdoc />
        public override void PageOpening()
        {
            base.PageOpening();

            // Attached on every opening and detached on every closing, so alternating open and
            // close keeps one handler on the event.
            voiceMailRecordHandler_.VoiceMailRecordDownloadCompleted += VoiceMailRecordHandler__VoiceMailRecordDownloadCompleted;
            // Assigning the property also pushes the stored voice mail volume to the playback
            // service.
            CurrentVolume = sharedData_.AudioSettings.VoiceMailVolume;

            if (playbackService_ == null)
            {
                Logger.Warn("[{0}] was null!", nameof(playbackService_));
                return;
            }

            // The device is set here and again in StartVoiceMailPlayback, so a device change made
            // later still applies at the next play.
            playbackService_.PlaybackDevice = sharedData_.AudioSettings.VoiceMailRenderDevice;
            playbackService_.AudioPlayerErrorOccurred += PlaybackService__AudioPlayerErrorOccurred;
            playbackService_.PlaybackPositionChanged += PlaybackService__PlaybackPositionChanged;
            playbackService_.PlaybackStopped += PlaybackService__PlaybackStopped;
        }

        /// <inheritdoc />
        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);

            if (voiceMailRecordHandler_ != null)
            {
                voiceMailRecordHandler_.VoiceMailRecordDownloadCompleted -= VoiceMailRecordHandler__VoiceMailRecordDownloadCompleted;
            }

            ContextActions.Clear();

            if (playbackService_ == null)
            {
                Logger.Warn("[{0}] was null!", nameof(playbackService_));
                return;
            }

            // Playback is stopped before the handlers are detached, and the service is kept so a
            // later opening can reuse it.
            playbackService_.StopPlayback();
            playbackService_.AudioPlayerErrorOccurred -= PlaybackService__AudioPlayerErrorOccurred;
            playbackService_.PlaybackPositionChanged -= PlaybackService__PlaybackPositionChanged;
            playbackService_.PlaybackStopped -= PlaybackService__PlaybackStopped;
        }

        #endregion

        #region Implementation of IPreSelectableRecord

        public void PreselectRecord(Guid recordId)
        {
            if (Equals(recordId, null))
            {
                return;
            }
            
            // The first record with a matching Id is assigned through the setter, whose callback
            // may stop playback; no match leaves the selection unchanged.
            var hit = VoiceMailRecordList.FirstOrDefault(x => x.Id == recordId);
            if (hit != null)
            {
                SelectedVoiceMailRecordViewModel = hit;
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Overrides of ContextMenuWorkItemPageBaseViewModel

        protected override void FillContextActions(VoiceMailRecordViewModel contextItem)
        {
            if (!IsContextMenuEnabled)
            {
                return;
            }

            // Actions are appended to ContextActions, and the list is emptied in PageClosing.
            var list = contextMenuFactory_.CreateContextMenu(contextItem);
            foreach (var contextAction in list)
            {
                ContextActions.Add(contextAction);
            }
        }
                
        #endregion
        
        #region Methods

        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            // The flag is set before any cleanup, so any later call, including one with dispose
            // false, does nothing.
            isDisposed_ = true;

            if (!dispose)
            {
                return;
            }

            if (voiceMailRecordHandler_ != null)
            {
                voiceMailRecordHandler_.VoiceMailRecordDownloadCompleted -= VoiceMailRecordHandler__VoiceMailRecordDownloadCompleted;
            }

            // Clears the collection returned by the handler's VoiceMailRecordList before the
            // service is torn down.
            VoiceMailRecordList.Clear();
            if (playbackService_ == null)
            {
                return;
            }

            playbackService_.StopPlayback();
            playbackService_.AudioPlayerErrorOccurred -= PlaybackService__AudioPlayerErrorOccurred;
            playbackService_.PlaybackPositionChanged -= PlaybackService__PlaybackPositionChanged;
            playbackService_.PlaybackStopped -= PlaybackService__PlaybackStopped;
            // Disposed last, after playback is stopped and its handlers are detached.
            playbackService_.Dispose();
        }
        

        #region ICommand Execute Methods

        private void ExecuteRemoveVoiceMailRecordsCommand()
        {
            var viewModels = new List<VoiceMailRecordViewModel>();
            // The multi-selection wins whenever it is set, and the single selection is used only
            // when that list is null. Example: three selected rows pass three records, while an
            // empty list yields none and no remove call is made.
            if (SelectedVoiceMailRecords != null)
            {
                viewModels = SelectedVoiceMailRecords.Cast<VoiceMailRecordViewModel>().Select(x => x).ToList();
            } else if (selectedVoiceMailRecordViewModel_ != null) {
                viewModels.Add(selectedVoiceMailRecordViewModel_);
            }
            if (viewModels.Any())
            {
                voiceMailRecordHandler_.RemoveVoiceMailRecords(new ReadOnlyCollection<VoiceMailRecordViewModel>(viewModels));
            }
        }

        #endregion

        private void VoiceMailRecordHandler__VoiceMailRecordDownloadCompleted(object sender, EventArgs e)
        {
            // Plays the record selected when the event arrives, which need not be the one whose
            // download was requested; with no selection nothing happens.
            if (selectedVoiceMailRecordViewModel_ == null)
            {
                return;
            }

            var response = voiceMailRecordHandler_.GetVoiceMailContent(ref selectedVoiceMailRecordViewModel_);
            if (!response.IsSuccess)
            {
                return;
            }

            // Here the temporary path goes straight to playback without being stored on the
            // record.
            if (TryWriteTemporaryFile(response.Value, out var tempFileName))
            {
                StartVoiceMailPlayback(tempFileName);
            }
        }
        
        
        private void ExecuteRowDoubleClickCommand()
        {
            if (selectedVoiceMailRecordViewModel_ == null)
            {
                return;
            }

            // The call starts only when CanCall accepts the record's number.
            if (callHandler_.CanCall(selectedVoiceMailRecordViewModel_.CallNumber))
            {
                callHandler_.InitiateCall(selectedVoiceMailRecordViewModel_.CallNumber);
            }
        }

        #region Playback Handling

        private void ExecutePlayCommand(VoiceMailRecordViewModel voiceMailRecordViewModel)
        {
            // While anything is playing, the command only stops playback, whichever record it was
            // invoked for, so a second press on Play acts as stop.
            if (IsPlaying)
            {
                Logger.Debug("Stopping playback.");
                playbackService_.StopPlayback();
                return;
            }

            // VoiceMail holds the local file path once content has been written, and an empty
            // value means the content still has to be fetched.
            if (string.IsNullOrEmpty(voiceMailRecordViewModel.VoiceMail))
            {
                voiceMailRecordHandler_.AcknowledgeVoiceMailRecords();
                var response = voiceMailRecordHandler_.GetVoiceMailContent(ref voiceMailRecordViewModel);
                if (response.IsSuccess)
                {
                    // On success the path is stored on the record, so the next play of this record
                    // skips fetching and plays the file directly.
                    if (TryWriteTemporaryFile(response.Value, out var tempFileName))
                    {
                        voiceMailRecordViewModel.VoiceMail = tempFileName;
                        StartVoiceMailPlayback(tempFileName);
                        return;
                    }
                }
                
                // Reached when fetching or writing fails; the download then ends in the
                // download-completed handler, which plays the record selected at that time.
                voiceMailRecordHandler_.DownloadVoiceMail(voiceMailRecordViewModel, false);
                return;
            }

            StartVoiceMailPlayback(voiceMailRecordViewModel.VoiceMail);
        }

        private void StartVoiceMailPlayback(string tempFileName)
        {
            // Without an audio device it logs and returns, and no change is raised for IsPlaying.
            if (sharedData_.AudioSettings.NoDevicesAvailable)
            {
                Logger.Warn("Unable to play voice message, no audio device available.");
                return;
            }

            playbackService_.Volume = CurrentVolume;
            playbackService_.PlaybackDevice = sharedData_.AudioSettings.VoiceMailRenderDevice;
            
            Logger.Info("Starting playback of voice mail '{0}' using '{1}'", tempFileName, sharedData_.AudioSettings.VoiceMailRenderDevice);
            // The ref points at this method's parameter, so a reassignment by the service reaches
            // neither the caller's variable nor the record's VoiceMail.
            playbackService_.StartPlayback(ref tempFileName);
            // Raised by hand because IsPlaying is computed from the service state.
            OnPropertyChanged(nameof(IsPlaying));
        }
        
        private bool TryWriteTemporaryFile(MemoryStream content, out string tempFileName)
        {
            // GetTempFileName creates a uniquely named zero-byte file, which the write below
            // fills.
            tempFileName = Path.GetTempFileName();
            var isSuccessful = true;
            
            try
            {
                // ToArray copies the whole contents of the stream regardless of its current
                // Position.
                File.WriteAllBytes(tempFileName, content.ToArray());
            }
            catch (Exception e)
            {
                // Any write failure is logged and reported as false, and tempFileName still holds
                // the created path.
                Logger.Warn(e, "Unable to write the given MemoryStream to the file system");
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /// <summary>
        /// This handler and the stop handler both refresh IsPlaying and TakenTime, so the view
        /// shows the stopped state and a zero time after an error or a stop.
        /// </summary>
        private void PlaybackService__AudioPlayerErrorOccurred(object sender, AudioPlayerErrorOccurredEventArgs ea)
        {
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(TakenTime));
        }

        private void PlaybackService__PlaybackStopped(object sender, EventArgs ea)
        {
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(TakenTime));
        }
        
        /// <summary>
        /// Position updates refresh only the elapsed time.
        /// </summary>
        private void PlaybackService__PlaybackPositionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TakenTime));
        }


        #endregion

        #endregion
    }
}
