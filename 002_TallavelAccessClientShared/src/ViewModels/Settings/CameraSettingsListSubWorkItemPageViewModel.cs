/*
 * Holds the shared state for settings pages that list cameras: the observable CameraListing, the
 * selected camera, a favorites flag and the handlers that subclasses use. The constructor takes
 * the camera handler from the session container and builds the favorite toggle command. Filling
 * the list, handling drops and refreshing the view are left to subclasses, which assign
 * DroppedCommand and implement UpdateCameraListView.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
    /// <summary>
    /// Context menu items for this page are built around CameraViewModel entries of CameraListing.
    /// </summary>
    public abstract class CameraSettingsListSubWorkItemPageViewModel : ContextMenuWorkItemPageBaseViewModel<CameraViewModel>
    {
        /// <summary>
        /// The collection containing the cameras.
        /// </summary>
        public ObservableCollection<CameraViewModel> CameraListing { get; } = new ObservableCollection<CameraViewModel>();

        protected CameraSettingsListSubWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, ISettingsHandler settingsHandler, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
          : base(logger, dispatcher)
        {
            SettingsHandler = settingsHandler;
            CameraHandler = sessionContainer.GetCameraHandler();
            ContextMenuFactory = contextMenuFactory;

            // Toggles by reading the current IsFavorite: a camera marked as favorite is removed
            // from the favorites, any other camera is added. The handler makes the change, not
            // this view model.
            FavoriteChangedCommand = new SmartRelayCommand<CameraViewModel>(cameraViewModel =>
            {
                Logger.Debug("Changing 'IsFavorite' of '{0}'", cameraViewModel.Key);

                if (cameraViewModel.IsFavorite)
                {
                    CameraHandler.RemoveFromFavorites(cameraViewModel);
                }
                else
                {
                    CameraHandler.AddToFavorites(cameraViewModel);
                }
            });

            // The context menu starts enabled. Subclasses check this flag before they build menu
            // entries.
            IsContextMenuEnabled = true;
        }

        /// <summary>
        /// Has a protected setter so that a subclass can assign its own drop handling in its
        /// constructor.
        /// </summary>
        public ICommand DroppedCommand { get; protected set; }
        public ICommand ChangeScanListUtilizedCommand { get; }
        public ICommand FavoriteChangedCommand { get; }
        public ICommand ChangeCustomLiveModeViewCommand { get; }

        private bool isFavoriteEnabled_;
        public bool IsFavoriteEnabled
        {
            get => isFavoriteEnabled_;
            set
            {
                isFavoriteEnabled_ = value;
                OnPropertyChanged();
            }
        }

        private CameraViewModel selectedCameraViewModel_;
        public CameraViewModel SelectedCameraViewModel
        {
            get => selectedCameraViewModel_;
            set
            {
                selectedCameraViewModel_ = value;
                OnPropertyChanged();
            }
        }

        protected ISettingsHandler SettingsHandler { get; }
        protected ICameraHandler CameraHandler { get; }
        protected IContextMenuFactory ContextMenuFactory { get; }

        /// <summary>
        /// Called when the page is displayed.
        /// </summary>
        public override void PageOpening()
        {
        }

        /// <summary>
        /// Called to refresh the list after settings that affect it may have changed. Each subclass
        /// decides what that refresh means.
        /// </summary>
        public abstract void UpdateCameraListView();
    }
}
