/*
 * Shows the camera handler's snapshots as a list, keeps that list in step with the handler, and
 * loads the image of the selected snapshot through the file handler. Opening the page reconciles
 * the list with the handler's current snapshots, then subscribes to list updates and download
 * completions. Closing unsubscribes from list updates and drops the loaded images. Selecting a
 * snapshot that has no image starts a JPG download, and its completion fills in the image only if
 * that snapshot is still selected. Handlers that may run off the UI thread re-post themselves
 * through the Dispatcher, so the collection and selection change on that thread.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.FileHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Logging;

namespace Tallavel.Access.Commons.Video.ViewModels
{
    public class VideoPicturesAndVideosViewModel : PageViewModelBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ICameraHandler cameraHandler;

        private readonly IFileHandler fileHandler;

        /// <summary>
        /// The single current snapshot; its image is the one that is loaded and shown.
        /// </summary>
        private SnapshotViewModel selectedSnapshotViewModel;

        /// <summary>
        /// The multi-selection, held as an untyped list. Save As, reload and remove act on it, and
        /// Save As and reload need exactly one entry.
        /// </summary>
        private IList selectedSnapshotViewModelList;

        public ObservableCollection<SnapshotViewModel> SnapshotViewModels { get; } = new ObservableCollection<SnapshotViewModel>();

        public VideoPicturesAndVideosViewModel(IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
            {
                throw new System.ArgumentNullException(nameof(businessHandlerFactory));
            }

            cameraHandler = businessHandlerFactory.CreateCameraHandler();
            fileHandler = businessHandlerFactory.CreateFileHandler();

            RemoveCommand = new RelayCommand(OnRemoveCommand);
            ReloadImageCommand = new RelayCommand(OnReloadImage);
        }

        public override string DisplayName => "VideoPicturesAndVideosViewModel";

        public ICommand RemoveCommand { get; }

        public ICommand ReloadImageCommand { get; }

        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        public SnapshotViewModel SelectedSnapshotViewModel
        {
            get
            {
                return selectedSnapshotViewModel;
            }
            set
            {
                // An unchanged selection does nothing. A new one refreshes both Enable flags, then
                // loads or announces the image, and finally announces itself.
                if (!Equals(selectedSnapshotViewModel, value))
                {
                    selectedSnapshotViewModel = value;

                    OnPropertyChanged("EnableSaveAs");
                    OnPropertyChanged("EnableReloadImage");

                    OnSelectedSnapshotViewModelChanged();

                    OnPropertyChanged();
                }
            }
        }

        public IList SelectedSnapshotViewModelList
        {
            get
            {
                return selectedSnapshotViewModelList;
            }
            set
            {
                if (!Equals(selectedSnapshotViewModelList, value))
                {
                    selectedSnapshotViewModelList = value;

                    OnPropertyChanged("EnableSaveAs");
                    OnPropertyChanged("EnableReloadImage");

                    OnPropertyChanged();
                }
            }
        }

        public bool ContextMenuEnabled => false;

        /// <summary>
        /// Needs a loaded image and exactly one selected row. EnableReloadImage below drops the
        /// image requirement, so a snapshot whose download failed can still be reloaded.
        /// </summary>
        public bool EnableSaveAs =>
            SelectedSnapshotViewModel?.Image != null
            && SelectedSnapshotViewModelList != null
            && SelectedSnapshotViewModelList.Count == 1;

        public bool EnableReloadImage =>
            SelectedSnapshotViewModel != null
            && SelectedSnapshotViewModelList != null
            && SelectedSnapshotViewModelList.Count == 1;

        public override bool IsValid()
        {
            return true;
        }

        public override void PageWillBeOpened()
        {
            void InitSnapshotViewModelHandling()
            {
                // Removing the handlers before adding them keeps at most one subscription per
                // handler from this instance when the page is opened again.
                cameraHandler.SnapshotViewModelListUpdated -= CameraHandler_SnapshotViewModelListUpdated;
                fileHandler.FileDownloadCompleted -= FileHandler_FileDownloadCompleted;

                logger.Info("Preparing snapshot page viewmodel");

                // Keys are compared ignoring case. For example, with A and B listed and the
                // handler holding b and C, C is added, A is removed and B is kept.
                var snapshotsToAdd = cameraHandler.CurrentSnapshots
                    .Where(c => !SnapshotViewModels.Any(d => d.Key.Equals(c.Key, System.StringComparison.InvariantCultureIgnoreCase))).ToArray();
                var snapshotsToRemove = SnapshotViewModels
                    .Where(c => !cameraHandler.CurrentSnapshots.Any(d => d.Key.Equals(c.Key, System.StringComparison.InvariantCultureIgnoreCase))).ToArray();

                // New snapshots are appended newest first, after any entries already listed.
                foreach (var capture in snapshotsToAdd.OrderByDescending(svm => svm.Time).ToArray())
                {
                    SnapshotViewModels.Add(capture);
                }

                foreach (var item in snapshotsToRemove)
                {
                    SnapshotViewModels.Remove(item);
                }

                // Picks the first entry only when nothing is selected, and the selection setter
                // then starts that entry's image download.
                if (SnapshotViewModels.Any() && SelectedSnapshotViewModel == null)
                {
                    SelectedSnapshotViewModel = SnapshotViewModels.First();
                }

                cameraHandler.SnapshotViewModelListUpdated += CameraHandler_SnapshotViewModelListUpdated;
                fileHandler.FileDownloadCompleted += FileHandler_FileDownloadCompleted;
            }

            base.PageWillBeOpened();

            // Runs the setup directly on the UI thread; otherwise it queues the setup there
            // without waiting, so the subscriptions may only be in place after this method
            // returns.
            if (this.Dispatcher.CheckAccess())
            {
                InitSnapshotViewModelHandling();
            }
            else
            {
                this.Dispatcher.BeginInvoke((System.Action)InitSnapshotViewModelHandling);
            }
        }

        public override void PageWillBeClosed()
        {
            void ReleaseSnapshotViewModelHandling()
            {
                cameraHandler.SnapshotViewModelListUpdated -= CameraHandler_SnapshotViewModelListUpdated;

                logger.Info("Releasing snapshot page viewmodel");

                // Dropping the images means a snapshot selected later has no image, so the
                // selection setter downloads it again.
                foreach (SnapshotViewModel svm in SnapshotViewModels.ToArray())
                {
                    svm.Image = null;
                }
            }

            base.PageWillBeClosed();

            if (this.Dispatcher.CheckAccess())
            {
                ReleaseSnapshotViewModelHandling();
            }
            else
            {
                this.Dispatcher.BeginInvoke((System.Action)ReleaseSnapshotViewModelHandling);
            }
        }

        public void UpdateProperties()
        {
            OnPropertyChanged("EnableSaveAs");
            OnPropertyChanged("EnableReloadImage");
        }

        protected void OnRemoveCommand(object parameter)
        {
            // Rows leave SnapshotViewModels only when the camera handler reports them in a list
            // update, not in this method.
            if (SelectedSnapshotViewModelList == null || SelectedSnapshotViewModelList.Count == 0)
            {
                return;
            }

            var snapshots = new Collection<SnapshotViewModel>();

            // The explicit SnapshotViewModel loop variable casts each untyped entry, so an item of
            // another type throws InvalidCastException.
            foreach (SnapshotViewModel svm in SelectedSnapshotViewModelList)
            {
                snapshots.Add(svm);
            }

            if (snapshots.Any())
            {
                cameraHandler.RemoveSnapshot(snapshots.ToArray());
            }
        }

        private void OnReloadImage(object obj)
        {
            if (SelectedSnapshotViewModelList == null || SelectedSnapshotViewModelList.Count != 1)
            {
                return;
            }

            // Clears the shown image before requesting a fresh JPG; the new bytes arrive through
            // FileHandler_FileDownloadCompleted.
            SelectedSnapshotViewModel.Image = null;
            fileHandler.DownloadFile(SupportedDownload.JpgImage, SelectedSnapshotViewModel.SystemId, SelectedSnapshotViewModel.File);
        }

        /// <summary>
        /// Applies the handler's added and deleted items directly instead of reconciling by key,
        /// and selects the first entry when nothing is selected.
        /// </summary>
        private void CameraHandler_SnapshotViewModelListUpdated(object sender, ListUpdatedEventArgs<SnapshotViewModel> e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                foreach (var added in e.AddedItems)
                {
                    SnapshotViewModels.Add(added);
                }

                foreach (var removed in e.DeletedItems)
                {
                    SnapshotViewModels.Remove(removed);
                }

                if (SnapshotViewModels.Any() && SelectedSnapshotViewModel == null)
                {
                    SelectedSnapshotViewModel = SnapshotViewModels.First();
                    return;
                }
            }
            else
            {
                // Re-posts this same handler with the same sender and arguments, so the collection
                // changes only on the UI thread.
                this.Dispatcher.BeginInvoke(new System.EventHandler<ListUpdatedEventArgs<SnapshotViewModel>>(CameraHandler_SnapshotViewModelListUpdated), sender, e);
            }
        }

        private void FileHandler_FileDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // Other download kinds are ignored before any thread switch.
            if (e.Download != SupportedDownload.JpgImage)
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                if (SelectedSnapshotViewModel == null)
                {
                    logger.Warn("SelectedSnapshotViewModel was null, no image display possible.");
                    return;
                }

                // Discards a download for any file other than the selected one, for example when
                // the selection moved on while the download was running; file names are compared
                // ignoring case.
                if (!SelectedSnapshotViewModel.File.Equals(e.File, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    logger.Warn("SelectedSnapshotViewModel.File did not match downloaded file.");
                    return;
                }

                if (!e.WasSuccessful)
                {
                    logger.Warn("Download of file '{0}' failed.", e.File);
                    return;
                }

                // Copies the content into a new array and refreshes both Enable flags, because
                // EnableSaveAs depends on Image.
                SelectedSnapshotViewModel.Image = e.Content.ToArray();
                OnPropertyChanged("EnableSaveAs");
                OnPropertyChanged("EnableReloadImage");
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action<object, FileDownloadCompletedEventArgs>(FileHandler_FileDownloadCompleted), sender, e);
            }
        }

        private void OnSelectedSnapshotViewModelChanged()
        {
            if (SelectedSnapshotViewModel == null)
            {
                return;
            }

            // An image that is already loaded is only announced. Otherwise a JPG download for this
            // snapshot's system and file starts, and the Enable flags are refreshed;
            // FileHandler_FileDownloadCompleted fills in the image later.
            if (SelectedSnapshotViewModel.Image != null)
            {
                OnPropertyChanged("Image");
            }
            else
            {
                fileHandler.DownloadFile(SupportedDownload.JpgImage, SelectedSnapshotViewModel.SystemId, SelectedSnapshotViewModel.File);

                SelectedSnapshotViewModel.Image = null;
                OnPropertyChanged("EnableSaveAs");
                OnPropertyChanged("EnableReloadImage");
            }
        }
    }
}
