/*
 * Presents the image memory records of a session handler as a page and lets the user load, reload,
 * save and remove images. The record list comes straight from the handler. Changing the single
 * selection loads that image's bytes, trying stored content first and then a download. Changing
 * the multi-selection list drives the enable flags for reload, save and delete. The page
 * subscribes to the handler's download-completed event in PageOpening and unsubscribes in
 * PageClosing, so each open must be paired with a close to avoid doubled notifications.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Video
{
    public sealed class ImageMemoryPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<ImageMemoryViewModel>
    {
        private readonly IImageMemoryHandler imageMemoryHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private ImageMemoryViewModel selectedImageMemoryViewModel_;
        /// <summary>
        /// Set by the view's multi-selection and separate from the single selection; the enable
        /// flags read its count.
        /// </summary>
        private IList selectedImageMemoryViewModelList_;

        public ImageMemoryPageWorkItemViewModel(ILogger logger, ISessionContainer sessionContainer, AppCommons appCommons, Dispatcher dispatcher, IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            this.imageMemoryHandler_ = sessionContainer.GetImageMemoryHandler();
            this.contextMenuFactory_ = contextMenuFactory;

            this.RemoveCommand = new SmartRelayCommand(this.ExecuteRemoveCommand);
            this.ReloadImageCommand = new SmartRelayCommand(this.ExecuteReloadImageCommand);
            this.SaveImageAsCommand = new SmartRelayCommand<ImageMemoryViewModel>(this.ExecuteSaveImageAsCommand);

            // Only the OnSitePanel app type gets context menus; FillContextActions checks this
            // flag first.
            this.IsContextMenuEnabled = appCommons.AppType == AppType.OnSitePanel;
        }

        public ICommand RemoveCommand { get; }
        public ICommand ReloadImageCommand { get; }
        public ICommand SaveImageAsCommand { get; }

        public override string DisplayName => "ImageMemoryPageWorkItemViewModel";

        /// <summary>
        /// Returns the handler's own collection, so records the handler adds or removes show up
        /// without this class copying them.
        /// </summary>
        public ObservableCollection<ImageMemoryViewModel> ImageMemoryList => this.imageMemoryHandler_.ImageMemoryRecordList;

        public IList SelectedImageMemoryViewModelList
        {
            get => this.selectedImageMemoryViewModelList_;
            set
            {
                this.selectedImageMemoryViewModelList_ = value;
                // The three flags are computed from the list, so each assignment re-raises all of
                // them for bindings.
                this.OnPropertyChanged(nameof(this.IsReloadImageEnabled));
                this.OnPropertyChanged(nameof(this.IsSaveAsEnabled));
                this.OnPropertyChanged(nameof(this.IsDeleteEnabled));
            }
        }

        public ImageMemoryViewModel SelectedImageMemoryViewModel
        {
            get => this.selectedImageMemoryViewModel_;
            set => this.SetProperty(ref this.selectedImageMemoryViewModel_, value, null, imageViewModel =>
            {
                // Items already marked for deletion are not loaded, and the enable flags are not
                // refreshed for them.
                if (imageViewModel == null || imageViewModel.IsMarkedForDeletion)
                {
                    return;
                }

                // Images with bytes already present are not fetched again; only a null or
                // zero-length image starts a load.
                if (imageViewModel.Image == null || imageViewModel.Image.Length == 0)
                {
                    // Content already held by the handler is tried first; only if that fails is a
                    // download requested. A failed download is logged, not thrown.
                    var rsltGetImageMemory = this.imageMemoryHandler_.GetImageMemoryContent(ref imageViewModel);
                    if (rsltGetImageMemory.IsFailure)
                    {
                        if (this.imageMemoryHandler_.DownloadImageMemory(imageViewModel).IsFailure)
                        {
                            this.Logger.Warn("Download of image [{0}/{1}] failed.", imageViewModel.Id, imageViewModel.DisplayName);
                        }
                    }
                    else
                    {
                        imageViewModel.Image = rsltGetImageMemory.Value.ToArray();
                        this.OnPropertyChanged(nameof(imageViewModel.Image));
                    }
                }

                // These notifications also run after a download request whose bytes are not
                // present yet; ImageDownloadCompleted raises them again once it finishes.
                this.OnPropertyChanged(nameof(this.IsReloadImageEnabled));
                this.OnPropertyChanged(nameof(this.IsSaveAsEnabled));
                this.OnPropertyChanged(nameof(this.IsDeleteEnabled));
            });
        }

        public bool IsReloadImageEnabled
        {
            // Reload needs exactly one selected item, since the command acts only on
            // SelectedImageMemoryViewModel.
            get { return this.SelectedImageMemoryViewModelList != null && this.SelectedImageMemoryViewModelList.Count == 1; }
        }

        public bool IsSaveAsEnabled
        {
            // Saving also needs loaded bytes, so this stays false until the selected image's
            // content arrives.
            get { return this.SelectedImageMemoryViewModelList != null && this.SelectedImageMemoryViewModelList.Count == 1 && this.SelectedImageMemoryViewModel?.Image != null; }
        }

        public bool IsDeleteEnabled
        {
            // True for any non-null list, even an empty one; ExecuteRemoveCommand then does
            // nothing.
            get { return this.SelectedImageMemoryViewModelList != null; }
        }

        public override void PageOpening()
        {
            base.PageOpening();

            if (this.imageMemoryHandler_ != null)
            {
                this.imageMemoryHandler_.ImageDownloadCompleted += this.ImageMemoryHandler__ImageDownloadCompleted;
                // Subscribing before requesting the records lets completion events raised during
                // retrieval reach this page.
                this.imageMemoryHandler_.RetrieveImageMemoryRecords();
            }
        }

        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);

            if (this.imageMemoryHandler_ != null)
            {
                this.imageMemoryHandler_.ImageDownloadCompleted -= this.ImageMemoryHandler__ImageDownloadCompleted;
            }
        }

        protected override void FillContextActions(ImageMemoryViewModel item)
        {
            if (!this.IsContextMenuEnabled)
            {
                return;
            }

            // The factory receives GetImageStoragePath as the way to ask the user for a file path.
            foreach (var contextActionsCollection in this.contextMenuFactory_.CreateContextMenu(item, GetImageStoragePath))
            {
                this.ContextActions.Add(contextActionsCollection);
            }
        }

        private static string GetImageStoragePath(ImageMemoryViewModel imageMemoryViewModel)
        {
            var saveDialog = new SaveFileDialog
            {
                DefaultExt = ".png",
                Filter = "PNG (*.png)|*.png",
                AddExtension = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                FileName = $"{imageMemoryViewModel.DisplayName}_{imageMemoryViewModel.TimeStamp:yyyyMMddHHmmss}.png"
            };

            var dialogResult = saveDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog yields an empty
            // string, which callers read as cancellation.
            return (dialogResult == true) ? saveDialog.FileName : string.Empty;
        }

        private void ExecuteReloadImageCommand()
        {
            if (this.SelectedImageMemoryViewModel == null)
            {
                return;
            }

            // Acts on the single selection only, which is why IsReloadImageEnabled requires a
            // count of one.
            this.imageMemoryHandler_.DownloadImageMemory(this.SelectedImageMemoryViewModel, true);
        }

        private void ExecuteRemoveCommand()
        {
            var imageViewModels = new System.Collections.Generic.List<ImageMemoryViewModel>();
            if (this.SelectedImageMemoryViewModelList != null && this.SelectedImageMemoryViewModelList.Count > 0)
            {
                // Every selected item must be an ImageMemoryViewModel, or Cast throws
                // InvalidCastException.
                imageViewModels = this.SelectedImageMemoryViewModelList.Cast<ImageMemoryViewModel>().Select(x => x).ToList();
            }

            // An empty or null selection leaves the handler untouched.
            if (imageViewModels.Any())
            {
                var imageViewModelCollection = new ReadOnlyCollection<ImageMemoryViewModel>(imageViewModels);
                this.imageMemoryHandler_.RemoveImageMemoryRecords(ref imageViewModelCollection);
            }
        }

        private void ExecuteSaveImageAsCommand(ImageMemoryViewModel imageMemoryViewModel)
        {
            if (imageMemoryViewModel?.Image == null)
            {
                return;
            }

            // Prompts the user; an empty result means the dialog was cancelled and nothing is
            // written.
            var imagePath = GetImageStoragePath(imageMemoryViewModel);
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            var rsltSaveImage = this.imageMemoryHandler_.SaveImageViewModelAs(ref imageMemoryViewModel, ref imagePath);
            if (rsltSaveImage.IsFailure)
            {
                // A failed write is logged with the path and the handler's error text and is not
                // rethrown.
                this.Logger.Warn("Encountered a problem while trying to write image to '{0}'{1}{2}", imagePath, Environment.NewLine, rsltSaveImage.Error);
                return;
            }

            this.Logger.Trace("Image saved.");
        }

        private void ImageMemoryHandler__ImageDownloadCompleted(object sender, EventArgs e)
        {
            // Completed downloads can change whether the selected image has bytes, which
            // IsSaveAsEnabled depends on.
            this.OnPropertyChanged(nameof(this.IsReloadImageEnabled));
            this.OnPropertyChanged(nameof(this.IsSaveAsEnabled));
            this.OnPropertyChanged(nameof(this.IsDeleteEnabled));
        }
    }
}
