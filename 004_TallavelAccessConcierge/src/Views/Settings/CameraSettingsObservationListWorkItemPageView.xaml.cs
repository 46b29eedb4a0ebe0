/*
 * Filters the camera list on the observation settings page. A search box and a set of filter
 * buttons write fields that FilterViewModel reads, and each change refreshes the collection view
 * taken from the CameraViewModelList resource. Each handler calls VerifyFilteredView before
 * changing state, so the predicate is attached to the current view before the refresh runs.
 * Opening the context menu passes the selected camera to the view model's command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.WebSocketModule.Services.VideoService;
using System;
using System.ComponentModel;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Views;

namespace Tallavel.Access.Concierge.Views.Settings
{
    /// <summary>
    /// Interaction logic for CameraSettingsObservationListWorkItemPageView.xaml
    /// </summary>
    public partial class CameraSettingsObservationListWorkItemPageView
    {
        /// <summary>
        /// Assigned only by VerifyFilteredView. While it is null, filter changes are stored but
        /// nothing is refreshed.
        /// </summary>
        private ICollectionView filteredView_;
        private CameraFilter currentCameraFilter_;
        private string scanTextFilter_ = string.Empty;

        /// <inheritdoc />
        public CameraSettingsObservationListWorkItemPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu lists the actions of the selected camera.
        /// </summary>
        private void LiveModeCameraList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (DataContext as Tallavel.Access.ClientShared.ViewModels.Settings.CameraSettingsListSubWorkItemPageViewModel)?.ContextActionsOpeningCommand?.Execute(LiveModeCameraList.SelectedItem);
        }

        /// <summary>
        /// Acts as the search string for the filter of the scan list
        /// </summary>
        public string ScanTextFilter
        {
            set
            {
                scanTextFilter_ = value;
                // The new text takes effect only through Refresh, which runs FilterViewModel again
                // on every item.
                filteredView_?.Refresh();
            }

            get => scanTextFilter_;
        }

        private void ScanSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // Text changes from any element other than ScanSearchTextBox are ignored.
            if (!sender.Equals(ScanSearchTextBox))
            {
                return;
            }

            // Because the filter is attached first, the Refresh in the ScanTextFilter setter
            // already uses FilterViewModel.
            VerifyFilteredView();
            ScanTextFilter = textBox.Text;
        }

        private void FilterButton_OnChecked(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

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

            // If the sender matches none of the buttons, the filter keeps its value, but the view
            // is still refreshed.
            filteredView_?.Refresh();
        }

        private void VerifyFilteredView()
        {
            if (!(FindResource("CameraViewModelList") is CollectionViewSource collectionViewSource) || collectionViewSource.View == null)
            {
                return;
            }

            // The predicate is attached again only when the source's View changes. A View replaced
            // after rebinding still gets the filter, while repeated calls on the same View do
            // nothing.
            if (filteredView_ == collectionViewSource.View)
            {
                return;
            }

            filteredView_ = collectionViewSource.View;
            filteredView_.Filter = FilterViewModel;
        }

        private bool FilterViewModel(object item)
        {
            if (!(item is CameraViewModel cameraViewModel))
            {
                return false;
            }

            // Observable mode drops cameras whose status is Unknown as well as cameras that are
            // not observable.
            if (currentCameraFilter_.Equals(CameraFilter.Observable) && (cameraViewModel.CameraStatus == CameraState.Unknown || !cameraViewModel.IsObservable))
            {
                return false;
            }

            if (currentCameraFilter_.Equals(CameraFilter.Favorites) && !cameraViewModel.IsFavorite)
            {
                return false;
            }

            // The match ignores case, so "gate" finds "Main Gate". An empty search text keeps
            // every camera, because IndexOf of an empty string returns 0.
            return cameraViewModel.DisplayName.IndexOf(ScanTextFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
