/*
 * Code-behind for the captures list. It toggles select-all, passes the grid's selection to the
 * view model and saves a single selected snapshot as a PNG. The selection handlers fetch the view
 * model from DataContext once and cache it through VerifyViewModel. The save handler reads
 * DataContext afresh on each click. After any selection change, UpdateProperties lets the view
 * model refresh its dependent state.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.Commons.Video.ViewModels;
using Tallavel.Access.Commons.Video.Views;

namespace ValteTo.Video.Views
{
    /// <summary>
    /// Interaction logic for VideoPicturesAndVideosView.xaml
    /// </summary>
    public partial class VideoPicturesAndVideosView : PicturesAndVideosUserControl
    {
        /// <summary>
        /// Stays null until DataContext holds a VideoPicturesAndVideosViewModel; once set, it is
        /// not read again.
        /// </summary>
        private VideoPicturesAndVideosViewModel viewModel = null;

        public VideoPicturesAndVideosView()
        {
            this.InitializeComponent();
        }

        private void SelectAllButton(object sender, RoutedEventArgs e)
        {
            VerifyViewModel();
            // Toggles: with 5 items and 3 selected, all 5 become selected; with 5 of 5 selected,
            // the selection is cleared.
            if (this.CaptureList.Items.Count != this.CaptureList.SelectedItems.Count)
            {
                this.CaptureList.SelectAll();
            }
            else
            {
                this.CaptureList.UnselectAll();
            }

            viewModel?.UpdateProperties();
        }
        private void ButtonSaveImageAs_Click(object sender, RoutedEventArgs e)
        {
            VideoPicturesAndVideosViewModel viewModel = this.DataContext as VideoPicturesAndVideosViewModel;
            if (viewModel == null)
            {
                return;
            }

            int selectedImageCount = viewModel.SelectedSnapshotViewModelList.Count;
            if (selectedImageCount.Equals(0))
            {
                return;
            }

            // Only exactly one selected snapshot is saved; with two or more selected, the click
            // does nothing.
            if (selectedImageCount.Equals(1))
            {
                SnapshotViewModel entity = viewModel.SelectedSnapshotViewModel;
                if (entity == null)
                {
                    return;
                }

                // The suggested name is the camera name, then the capture time as fourteen digits
                // from year to second, with a .png extension.
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = ".png",
                    Filter = "PNG (*.png)|*.png",
                    AddExtension = true,
                    InitialDirectory =
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures),
                    // Default file name with the naming convention of [CamName]_[Snapshottaken]
                    FileName = $"{entity.CameraName}_{entity.Time:yyyyMMddHHmmss}.png"
                };

                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    // Writes the stored image bytes unchanged; an existing file of that name is
                    // overwritten.
                    File.WriteAllBytes(saveFileDialog.FileName, entity.Image);
                }
            }
        }
        /// <summary>
        /// The grid's selected rows are the view model's selection list (delete, reload, save as).
        /// </summary>
        private void CaptureList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VerifyViewModel();
            if (viewModel != null)
            {
                // Hands over the grid's SelectedItems, so delete, reload and save act on the rows
                // chosen here.
                viewModel.SelectedSnapshotViewModelList = this.CaptureList.SelectedItems;
            }

            viewModel?.UpdateProperties();
        }

        private void VerifyViewModel()
        {
            if (viewModel == null)
            {
                this.viewModel = this.DataContext as VideoPicturesAndVideosViewModel;
            }
        }
    }
}
