/*
 * Backs the video settings page by binding its controls to the video section of the settings
 * handler. It keeps two orderable lists filled from the same current cameras, one for live mode
 * and one for scan mode. The user can reorder them through a context menu or drag and drop, and
 * can flag cameras as favorites or as scanned. PageWillBeOpened loads the settings and fills both
 * lists once per open, and PageWillBeClosed saves the settings, writes each list's order back into
 * SortIndex or ScanIndex and stores the camera info. IsCustomLiveModeDisplayed decides which list
 * the double-click, context menu and drop handlers act on.
 */
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Helpers;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using System;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;

namespace Tallavel.Access.Commons.Settings.ViewModels
{
    public class SettingsVideoViewModel : PageViewModelBase
    {
        #region members

        /// <summary>
        /// Static, so it is shared by every instance of this view model.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the VideoSettings object that most bool and int properties read and write
        /// directly, so none of them keeps its own copy.
        /// </summary>
        private readonly ISettingsHandler settingsHandler;

        private readonly AppCommons appCommons;

        /// <summary>
        /// Provides CurrentCameras, the observed-camera set that both lists register with, and
        /// StoreCameraInfo for persisting the indices.
        /// </summary>
        private readonly ICameraHandler cameraHandler;

        private CameraViewModel selectedCamera;

        /// <summary>
        /// Backing field for IsCustomLiveModeDisplayed: true means the live list is the active one,
        /// false means the scan list.
        /// </summary>
        private bool customLiveModeCheckboxIsChecked;

        /// <summary>
        /// Page-level copy of the favorites flag, taken from appCommons.EnableFavorites each time
        /// the page opens.
        /// </summary>
        private bool areFavoriteEnabled;

        /// <summary>
        /// Backing field for IsLoaded, which lets PageWillBeOpened and PageWillBeClosed return
        /// early when repeated.
        /// </summary>
        private bool pageLoaded;

        #endregion

        #region constructor

        /// <summary>
        /// Throws when the factory is null; commons is stored as given and is read later by
        /// ContextMenuEnabled and by the double-click command's can-execute check.
        /// </summary>
        public SettingsVideoViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons commons)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            appCommons = commons;
            cameraHandler = businessHandlerFactory.CreateCameraHandler();

            // The double-click command can run only while favorites are enabled for the whole
            // application, and OnRowDoubleClick checks this flag again.
            RowDoubleClickCommand = new RelayCommand(_ => OnRowDoubleClick(), o => appCommons.EnableFavorites);
            // The context menu opens only when the application type is Client.
            ContextActionsOpeningCommand =
                new RelayCommand<CameraViewModel>(OnContextActionsOpening, o => ContextMenuEnabled);
            DroppedCommand = new RelayCommand<DragDropObject>(OnDroppedExecute);
            ChangeScanListUtilizedCommand = new RelayCommand<ScanMode>(OnChangeScanListUtilized);
            FavoriteChangedCommand = new RelayCommand<CameraViewModel>(OnFavoriteChangedExecute);
            ChangeCustomLiveModeViewCommand = new RelayCommand<bool>(OnChangeCustomLiveModeView);
        }

        #endregion

        #region properties

        /// <summary>
        /// Returns the class name itself as the display name.
        /// </summary>
        public override string DisplayName => $"{nameof(SettingsVideoViewModel)}";

        /// <summary>
        /// Filled from the same CurrentCameras source as ScanCameraListing, but ordered
        /// independently, so moving a row here does not reorder the scan list.
        /// </summary>
        public ObservableCollection<CameraViewModel> LiveCameraListing { get; } =
            new ObservableCollection<CameraViewModel>();

        public ObservableCollection<CameraViewModel> ScanCameraListing { get; } =
            new ObservableCollection<CameraViewModel>();

        public bool ContextMenuEnabled => appCommons.ApplicationType == AppType.Client;

        public ObservableCollection<TallavelContextMenuItem<CameraViewModel>> ContextActions { get; } =
            new ObservableCollection<TallavelContextMenuItem<CameraViewModel>>();

        /// <summary>
        /// Row currently picked in the active list; OnRowDoubleClick toggles a flag on it.
        /// </summary>
        public CameraViewModel SelectedCamera
        {
            get { return selectedCamera; }
            set
            {
                if (Equals(selectedCamera, value))
                {
                    return;
                }

                selectedCamera = value;
                OnPropertyChanged(nameof(SelectedCamera));
            }
        }

        /// <summary>
        /// Writes straight through to VideoSettings, and the value is kept only when
        /// PageWillBeClosed calls Save.
        /// </summary>
        public bool HideHomeObservation
        {
            get { return settingsHandler.VideoSettings.HideHomeObservation; }
            set
            {
                if (HideHomeObservation == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.HideHomeObservation = value;
                OnPropertyChanged(nameof(HideHomeObservation));
            }
        }

        public bool ShowHomeFavoritesOnly
        {
            get { return settingsHandler.VideoSettings.ShowHomeFavoritesOnly; }
            set
            {
                if (ShowHomeFavoritesOnly == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.ShowHomeFavoritesOnly = value;
                OnPropertyChanged(nameof(ShowHomeFavoritesOnly));
            }
        }

        public bool LiveModeFavoritesOnly
        {
            get { return settingsHandler.VideoSettings.LiveModeFavoritesOnly; }
            set
            {
                if (LiveModeFavoritesOnly == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.LiveModeFavoritesOnly = value;
                OnPropertyChanged(nameof(LiveModeFavoritesOnly));
            }
        }

        /// <summary>
        /// Also raises IsCustomScanEnabled, because that property is derived from ScanMode.
        /// </summary>
        public ScanMode ScanMode
        {
            get { return settingsHandler.VideoSettings.ScanMode; }
            set
            {
                if (ScanMode == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.ScanMode = value;
                OnPropertyChanged(nameof(ScanMode));
                OnPropertyChanged(nameof(IsCustomScanEnabled));
            }
        }

        /// <summary>
        /// Also raises DisplayFavoriteFilter, which depends on this value;
        /// ChangeCustomLiveModeViewCommand and OnChangeScanListUtilized both set it through this
        /// setter.
        /// </summary>
        public bool IsCustomLiveModeDisplayed
        {
            get { return customLiveModeCheckboxIsChecked; }
            set
            {
                if (customLiveModeCheckboxIsChecked == value)
                {
                    return;
                }

                customLiveModeCheckboxIsChecked = value;
                OnPropertyChanged(nameof(DisplayFavoriteFilter));
                OnPropertyChanged(nameof(IsCustomLiveModeDisplayed));
            }
        }

        /// <summary>
        /// When true, the live list opens ordered by SortIndex and closing writes the list order
        /// back; when false, it opens ordered by DisplayName and closing resets every SortIndex to
        /// int.MaxValue.
        /// </summary>
        public bool UseCustomSortInLiveMode
        {
            get { return settingsHandler.VideoSettings.UseCustomSortInLiveMode; }
            set
            {
                if (UseCustomSortInLiveMode == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.UseCustomSortInLiveMode = value;
                OnPropertyChanged(nameof(UseCustomSortInLiveMode));
            }
        }

        /// <summary>
        /// When true, the scan list opens ordered by ScanIndex, but closing writes the order back
        /// only if ScanMode is also Custom.
        /// </summary>
        public bool UseCustomSortInScanMode
        {
            get { return settingsHandler.VideoSettings.UseCustomSortInScanMode; }
            set
            {
                if (UseCustomSortInScanMode == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.UseCustomSortInScanMode = value;
                OnPropertyChanged(nameof(UseCustomSortInScanMode));
            }
        }

        /// <summary>
        /// Passed through with no range check, so any int, including zero or a negative value,
        /// reaches VideoSettings.
        /// </summary>
        public int ScanChangeInterval
        {
            get { return settingsHandler.VideoSettings.ScanChangeInterval; }
            set
            {
                if (ScanChangeInterval == value)
                {
                    return;
                }

                settingsHandler.VideoSettings.ScanChangeInterval = value;
                OnPropertyChanged(nameof(ScanChangeInterval));
            }
        }

        /// <summary>
        /// Also raises DisplayFavoriteFilter, since the filter is shown only when this flag and
        /// IsCustomLiveModeDisplayed are both true.
        /// </summary>
        public bool AreFavoritesEnabled
        {
            get { return areFavoriteEnabled; }
            set
            {
                if (areFavoriteEnabled == value)
                {
                    return;
                }

                areFavoriteEnabled = value;
                OnPropertyChanged(nameof(DisplayFavoriteFilter));
                OnPropertyChanged(nameof(AreFavoritesEnabled));
            }
        }

        /// <summary>
        /// The attributes declare which properties this one is derived from; both setters also
        /// raise its change notification explicitly.
        /// </summary>
        [DependsOn(nameof(AreFavoritesEnabled))]
        [DependsOn(nameof(IsCustomLiveModeDisplayed))]
        public bool DisplayFavoriteFilter => AreFavoritesEnabled && IsCustomLiveModeDisplayed;

        /// <summary>
        /// True only while ScanMode is Custom; ScanMode's setter re-raises it.
        /// </summary>
        public bool IsCustomScanEnabled => ScanMode.Equals(ScanMode.Custom);

        /// <summary>
        /// Set true at the end of PageWillBeOpened and false at the end of PageWillBeClosed;
        /// several handlers ignore input while it is false.
        /// </summary>
        public bool IsLoaded
        {
            get { return pageLoaded; }
            set
            {
                if (pageLoaded == value)
                {
                    return;
                }

                pageLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }
        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand DroppedCommand { get; }

        public ICommand ChangeScanListUtilizedCommand { get; }
        
        public ICommand FavoriteChangedCommand { get; }
        public ICommand ChangeCustomLiveModeViewCommand { get; }

        #endregion

        #region methods

        /// <summary>
        /// Nothing on this page can fail validation, so it always returns true.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            // A repeated open while already loaded does nothing, so it does not reload the
            // settings or rebuild the lists over unsaved reorderings.
            if (IsLoaded)
            {
                return;
            }
            
            logger.Debug("Opening page");

            // Settings must be loaded before InitCameraListing, because the custom-sort flags read
            // from VideoSettings decide each list's order.
            settingsHandler.Load(AvailableSetting.Video);

            // Off the dispatcher thread the fill is posted, so the lists may fill only after this
            // method has returned and IsLoaded is already true.
            InitCameraListing();

            base.PageWillBeOpened();

            // The page always opens on the live list, whatever view was shown last time.
            IsCustomLiveModeDisplayed = true;
            AreFavoritesEnabled = appCommons.EnableFavorites;

            IsLoaded = true;
        }
        
        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            if (!IsLoaded)
            {
                return;
            }
            
            // Off the UI thread the whole close is posted to the dispatcher, and IsLoaded stays
            // true until that posted call runs.
            if (Dispatcher.CheckAccess())
            {
                logger.Debug("Closing page");
            
                settingsHandler.Save(AvailableSetting.Video);

                // Example with LiveModeFavoritesOnly and a list of A (favorite), B, C (favorite):
                // A gets 0, B gets int.MaxValue and C gets 1. Without favorites-only, A, B and C
                // get 0, 1 and 2.
                if (UseCustomSortInLiveMode)
                {
                    int i = 0;
                    foreach (var cameraViewModel in LiveCameraListing)
                    {
                        // remove before sorting so no undesirable sorting events
                        // from ObservedCameras collection are fired
                        cameraHandler.RemoveFromObservedCameras(cameraViewModel);

                        if (LiveModeFavoritesOnly && cameraViewModel.IsFavorite)
                        {
                            cameraViewModel.SortIndex = i++;
                        }
                        else if (LiveModeFavoritesOnly && !cameraViewModel.IsFavorite)
                        {
                            cameraViewModel.SortIndex = int.MaxValue;
                        }
                        else if (!LiveModeFavoritesOnly)
                        {
                            cameraViewModel.SortIndex = i++;
                        }
                    }
                }
                else
                {
                    foreach (var cameraViewModel in LiveCameraListing)
                    {
                        cameraViewModel.SortIndex = int.MaxValue;
                        cameraHandler.RemoveFromObservedCameras(cameraViewModel);
                    }
                }

                // Example: a list of X (scanned), Y, Z (scanned) gives X 0, Y int.MaxValue and Z
                // 1, so unscanned cameras sort after every scanned one.
                if (UseCustomSortInScanMode && ScanMode.Equals(ScanMode.Custom))
                {
                    int i = 0;
                    foreach (var cameraViewModel in ScanCameraListing)
                    {
                        cameraViewModel.ScanIndex = cameraViewModel.IsScanned ? i++ : int.MaxValue;

                        // remove before sorting so no undesirable sorting events
                        // from ObservedCameras collection are fired
                        cameraHandler.RemoveFromObservedCameras(cameraViewModel);
                    }
                }
                else
                {
                    // Without a custom scan order, every ScanIndex becomes int.MaxValue, so the
                    // next open falls back to DisplayName order among equal keys.
                    foreach (var cameraViewModel in ScanCameraListing)
                    {
                        cameraViewModel.ScanIndex = int.MaxValue;
                        cameraHandler.RemoveFromObservedCameras(cameraViewModel);
                    }
                }

                // Runs only after both loops have set every index, so the stored info holds the
                // final order.
                cameraHandler.StoreCameraInfo();
                
                base.PageWillBeClosed();
            
                // Cleared last, so the next PageWillBeOpened loads the settings again.
                IsLoaded = false;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(PageWillBeClosed));
            }
        }

        /// <summary>
        /// Target of ChangeCustomLiveModeViewCommand; it routes through the property so the
        /// dependent notifications are raised.
        /// </summary>
        private void OnChangeCustomLiveModeView(bool enableCustomLiveMode)
        {
            IsCustomLiveModeDisplayed = enableCustomLiveMode;
        }

        /// <summary>
        /// Clears both lists first, so a repeated call does not add duplicates. Each list starts in
        /// DisplayName order and switches to SortIndex or ScanIndex order when its custom-sort flag
        /// is on. LINQ OrderBy is stable, so cameras sharing int.MaxValue keep the order in which
        /// CurrentCameras yields them, after all indexed ones.
        /// </summary>
        private void InitCameraListing()
        {
            if (Dispatcher.CheckAccess())
            {
                LiveCameraListing.Clear();
                ScanCameraListing.Clear();

                var liveCameras = cameraHandler.CurrentCameras.OrderBy(cvm => cvm.DisplayName);
                if (UseCustomSortInLiveMode)
                {
                    liveCameras = cameraHandler.CurrentCameras.OrderBy(cvm => cvm.SortIndex);
                }

                foreach (CameraViewModel item in liveCameras)
                {
                    LiveCameraListing.Add(item);
                    // Each camera is registered with the observed set as it is added;
                    // PageWillBeClosed removes them again.
                    cameraHandler.AddToObservedCameras(item);
                }

                var scanCameras = cameraHandler.CurrentCameras.OrderBy(cvm => cvm.DisplayName);
                if (UseCustomSortInScanMode)
                {
                    scanCameras = cameraHandler.CurrentCameras.OrderBy(cvm => cvm.ScanIndex);
                }

                foreach (CameraViewModel item in scanCameras)
                {
                    ScanCameraListing.Add(item);
                    cameraHandler.AddToObservedCameras(item);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InitCameraListing));
            }
        }

        /// <summary>
        /// Toggles the favorite flag on the live list, but only when page-level favorites are
        /// enabled, or toggles the scanned flag on the scan list. It returns early when application
        /// favorites are off, no row is selected or the page is not loaded.
        /// </summary>
        private void OnRowDoubleClick()
        {
            if (!appCommons.EnableFavorites || SelectedCamera == null || !IsLoaded)
            {
                return;
            }

            if (IsCustomLiveModeDisplayed)
            {
                if (AreFavoritesEnabled)
                {
                    SelectedCamera.IsFavorite = !SelectedCamera.IsFavorite;
                }
            }
            else
            {
                SelectedCamera.IsScanned = !SelectedCamera.IsScanned;
            }
        }

        /// <summary>
        /// Rebuilds ContextActions for the right-clicked camera each time the menu opens, clearing
        /// it first so a null camera leaves an empty menu. Items are added in this order: move to
        /// top, move one up, flag toggle, move one down, move to bottom. Every item shares one
        /// command, and its handler reads the target from the item.
        /// </summary>
        private void OnContextActionsOpening(CameraViewModel viewModel)
        {
            ContextActions.Clear();

            if (viewModel == null)
            {
                return;
            }

            var command = new RelayCommand(ContextMenuExecuteCommandHandler);

            if (IsCustomLiveModeDisplayed)
            {
                var itemIndex = LiveCameraListing.IndexOf(viewModel);

                // Upward moves are offered only under custom sort and when the row is not already
                // first; an index of -1, for a camera not in the list, also excludes them.
                if (UseCustomSortInLiveMode && itemIndex > 0)
                {
                    string moveToTopAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveToTop), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveToTop, moveToTopAction, command, viewModel));
                    
                    string moveOneUpAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveOneUp), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveOneUp, moveOneUpAction, command, viewModel));
                }

                // The favorite item's title is translated using the enum value's name as the key.
                if (AreFavoritesEnabled)
                {
                    ContextAction favAction = ContextAction.AddToFavorites;
                    if (viewModel.IsFavorite)
                    {
                        favAction = ContextAction.RemoveFromFavorites;
                    }
                    string favActionTitle = Translator<UIStrings>.Translate(favAction.ToString(), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(favAction, favActionTitle, command, viewModel));
                }

                // Downward moves need a following row. Example: with 3 rows, index 2 gives 3 < 3,
                // which is false, so no downward items are added.
                if (UseCustomSortInLiveMode && itemIndex >= 0 && (itemIndex + 1) < LiveCameraListing.Count)
                {
                    string moveOneDownAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveOneDown), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveOneDown, moveOneDownAction, command, viewModel));
                    
                    string moveToBottomAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveToBottom), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveToBottom, moveToBottomAction, command, viewModel));
                }
            }
            else
            {
                var itemIndex = ScanCameraListing.IndexOf(viewModel);

                if (UseCustomSortInScanMode && itemIndex > 0)
                {
                    string moveToTopAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveToTop), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveToTop, moveToTopAction, command, viewModel));

                    string moveOneUpAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveOneUp), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveOneUp, moveOneUpAction, command, viewModel));
                }

                // In the scan view the add or remove scan entry is always offered, with its
                // translation key given as a literal string instead of the enum name.
                string scanActionTitle;
                ContextAction scanAction;
                if (viewModel.IsScanned)
                {
                    scanAction = ContextAction.RemoveFromScan;
                    scanActionTitle = "RemoveFromScanList";
                }
                else
                {
                    scanAction = ContextAction.AddToScan;
                    scanActionTitle = "AddToScanList";
                }
                string scanActionText = Translator<UIStrings>.Translate(scanActionTitle, Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(scanAction, scanActionText, command, viewModel));

                if (UseCustomSortInScanMode && itemIndex >= 0 && (itemIndex + 1) < LiveCameraListing.Count)
                {
                    string moveOneDownAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveOneDown), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveOneDown, moveOneDownAction, command, viewModel));

                    string moveToBottomAction = Translator<UIStrings>.Translate(nameof(UIStrings.MoveToBottom), Translator.CurrentCulture);
                    ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MoveToBottom, moveToBottomAction, command, viewModel));
                }
            }
        }

        /// <summary>
        /// Applies the chosen action to the active list, looking up the row's index again when the
        /// action runs. Example: with 4 rows, MoveToBottom from index 1 calls Move(1, 3). MoveOneUp
        /// at index 0 and MoveOneDown at the last index do nothing.
        /// </summary>
        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            if (!(parameter is TallavelContextMenuItem<CameraViewModel> item))
            {
                return;
            }

            var cameraList = IsCustomLiveModeDisplayed ? LiveCameraListing : ScanCameraListing;
            var itemIndex = IsCustomLiveModeDisplayed ? LiveCameraListing.IndexOf(item.Item) : ScanCameraListing.IndexOf(item.Item);
            var maxItemIndex = cameraList.Count - 1;

            switch (item.ContextItems.Key)
            {
                case ContextAction.MoveToTop:
                    cameraList.Move(itemIndex, 0);
                    break;

                case ContextAction.MoveOneUp:
                    if (itemIndex > 0)
                    {
                        cameraList.Move(itemIndex, itemIndex - 1);
                    }

                    break;

                case ContextAction.MoveOneDown:
                    if (itemIndex < maxItemIndex)
                    {
                        cameraList.Move(itemIndex, itemIndex + 1);
                    }

                    break;

                case ContextAction.MoveToBottom:
                    cameraList.Move(itemIndex, maxItemIndex);
                    break;

                // The flag actions set a fixed value rather than toggling, so running the same
                // action twice gives the same state.
                case ContextAction.AddToScan:
                    item.Item.IsScanned = true;
                    break;

                case ContextAction.RemoveFromScan:
                    item.Item.IsScanned = false;
                    break;

                case ContextAction.AddToFavorites:
                    item.Item.IsFavorite = true;
                    break;

                case ContextAction.RemoveFromFavorites:
                    item.Item.IsFavorite = false;
                    break;
            }
        }

        /// <summary>
        /// Moves the dragged camera to the drop target's position in the active list, shifting the
        /// rows in between. Example: for A, B, C, D, dropping D onto B calls Move(3, 1) and gives
        /// A, D, B, C. Null input or objects that are not cameras are ignored.
        /// </summary>
        private void OnDroppedExecute(DragDropObject ddo)
        {
            if (ddo == null)
            {
                return;
            }

            if (!(ddo.DragObject is CameraViewModel dragItem) || !(ddo.DropObject is CameraViewModel dropItem))
            {
                return;
            }

            var cameraList = IsCustomLiveModeDisplayed ? LiveCameraListing : ScanCameraListing;

            var dropIndex = cameraList.IndexOf(dropItem);
            var dragIndex = cameraList.IndexOf(dragItem);

            cameraList.Move(dragIndex, dropIndex);
        }

        /// <summary>
        /// Ignored before the page is loaded. The mode is set through the property so
        /// IsCustomScanEnabled is raised; any mode other than Custom also switches the view back to
        /// the live list and re-raises the favorites notifications.
        /// </summary>
        private void OnChangeScanListUtilized(ScanMode scanMode)
        {
            if (!IsLoaded)
            {
                return;
            }

            ScanMode = scanMode;

            if (ScanMode == ScanMode.Custom)
            {
                return;
            }

            IsCustomLiveModeDisplayed = true;

            OnPropertyChanged(nameof(AreFavoritesEnabled));
            OnPropertyChanged(nameof(DisplayFavoriteFilter));
        }

        /// <summary>
        /// Toggles the camera's favorite flag; a null camera or a page that is not loaded is
        /// ignored.
        /// </summary>
        private void OnFavoriteChangedExecute(CameraViewModel cameraViewModel)
        {
            if (cameraViewModel == null || !IsLoaded)
            {
                return;
            }

            if (cameraViewModel.IsFavorite)
            {
                cameraViewModel.IsFavorite = false;
            }
            else
            {
                cameraViewModel.IsFavorite = true;
            }
        }
        #endregion
    }
}
