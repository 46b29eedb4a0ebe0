using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Commons.Video.ViewModels;
using Tallavel.Access.ControlLibrary.Other;

namespace ValteTo.Video.Views
{
    /// <summary>
    /// Interaktionslogik für VideoLiveModeView.xaml
    /// </summary>
    public partial class VideoLiveModeView : UserControl
    {
        /// <summary>
        /// Loads the markup: save button, camera labels, navigation buttons and camera listing.
        /// </summary>
        public VideoLiveModeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model shows its visible cameras in the four video controls it is handed.
        /// </summary>
        private void VideoLiveModeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VideoLiveModeViewModel viewModel)
            {
                viewModel.FirstVideoDisplay = this.FirstVideoDisplayControl;
                viewModel.SecondVideoDisplay = this.SecondVideoDisplayControl;
                viewModel.ThirdVideoDisplay = this.ThirdVideoDisplayControl;
                viewModel.FourthVideoDisplay = this.FourthVideoDisplayControl;
            }
        }

        /// <summary>
        /// Taken back when the page is left, which detaches the streams from the controls.
        /// </summary>
        private void VideoLiveModeView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VideoLiveModeViewModel viewModel)
            {
                viewModel.FirstVideoDisplay = null;
                viewModel.SecondVideoDisplay = null;
                viewModel.ThirdVideoDisplay = null;
                viewModel.FourthVideoDisplay = null;
            }
        }
    }
}
