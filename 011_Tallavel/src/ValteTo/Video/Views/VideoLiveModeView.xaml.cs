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
    }
}
