/*
 * Code-behind for a camera list page. It narrows the CameraViewModelList collection view by search
 * text and by one of three filter buttons, and passes context-menu openings on to the view model.
 * Both event handlers first call VerifyFilteredView so the predicate is attached to the current
 * view. They then change the shared filter state and refresh the view. During a refresh,
 * FilterViewModel reads that state for each item.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class ClientCameraSettingsObservationListWorkItemPageView : UserControl
    {
        #region Fields

        // contains filtered view reference
        private ICollectionView filteredView_;

        // stores text to filter
        private string scanTextFilter_ = string.Empty;
        /// <summary>
        /// Setting the text re-runs the filter over the view at once. Until VerifyFilteredView has
        /// found a view, the value is only stored.
        /// </summary>
        public string ScanTextFilter
        {
            get => scanTextFilter_;
            set
            {
                {
                    scanTextFilter_ = value;
                    filteredView_?.Refresh();
                }
            }
        }

        // query the currently checked filter button
        private CameraFilter currentCameraFilter_;
        #endregion

        #region Constructor
        public ClientCameraSettingsObservationListWorkItemPageView()
        {
            InitializeComponent();
        }
        #endregion

        #region Events

        // textbox search list refilter
        private void ScanSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var senderControl = sender as TextBox;
            if (senderControl == null)
                return;

            // Only the search box drives the text filter, and other text boxes routed to this
            // handler are ignored.
            if (!sender.Equals(ScanSearchTextBox))
                return;

            // Attaching the predicate first means the refresh in the setter below already applies
            // the new text.
            VerifyFilteredView();
            ScanTextFilter = senderControl.Text;
        }

        // filter button state changed event switch
        private void FilterButton_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            VerifyFilteredView();

            // A sender that matches none of the three buttons leaves the previous filter in place,
            // but the view is still refreshed.
            if (sender.Equals(FilterButtonLiveAll))
            {
                currentCameraFilter_ = CameraFilter.All;
            }
            else if (sender.Equals(FilterButtonFavorite))
            {
                currentCameraFilter_ = CameraFilter.Favorites;
            }
            else if (sender.Equals(FilterButtonLiveObservable))
            {
                currentCameraFilter_ = CameraFilter.Observable;
            }

            filteredView_?.Refresh();
        }
        #endregion

        #region FilterImplementation

        // implemention of the currently filtered view
        private void VerifyFilteredView()
        {
            // access actual view
            if (!(FindResource("CameraViewModelList") is CollectionViewSource source))
                return;

            if (source.View == null)
                return;

            // The predicate is attached once per view instance. If the source later supplies a new
            // view, the next event attaches it again.
            if (filteredView_ == source.View)
                return;

            filteredView_ = source.View;

            filteredView_.Filter = item => FilterViewModel(item);
        }

        // implementation of the filter logic
        private bool FilterViewModel(object item)
        {
            // Items that are not camera view models are always hidden.
            if (!(item is CameraViewModel viewmodel))
                return false;

            switch (currentCameraFilter_)
            {
                // With Observable, a camera is dropped if its status is CAM_STATE_NO_COLOR or it
                // is not observable. With Favorites, a camera is dropped if it is not a favorite.
                case CameraFilter.Observable when viewmodel.CameraStatus == CameraState.CAM_STATE_NO_COLOR || !viewmodel.IsObservable:
                case CameraFilter.Favorites when !viewmodel.IsFavorite:
                    return false;
                default:
                    // All other cases, including All and cameras that passed the checks above,
                    // fall through to a case-insensitive substring match. For example, filter
                    // "gate" keeps "Front Gate 2", and an empty filter keeps every camera because
                    // IndexOf returns 0.
                    return viewmodel.DisplayName.IndexOf(ScanTextFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
        }



        #endregion


        // Before the context menu opens it is filled for the camera under the mouse (move up/down, scan list).
        private void LiveModeCameraList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (DataContext as ClientShared.ViewModels.Settings.CameraSettingsListSubWorkItemPageViewModel)?.ContextActionsOpeningCommand?.Execute(
                (e.OriginalSource as System.Windows.FrameworkElement)?.DataContext);
        }
    }
}
