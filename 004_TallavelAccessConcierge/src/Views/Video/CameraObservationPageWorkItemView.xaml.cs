using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.ClientShared.ViewModels.Video;

namespace Tallavel.Access.Concierge.Views.Video
{
    /// <summary>
    /// Interaction logic for CameraObservationPageWorkItemView.xaml: the live video page of the
    /// CameraObservationPageWorkItemViewModel, found by its name.
    /// </summary>
    public partial class CameraObservationPageWorkItemView : UserControl
    {
        public CameraObservationPageWorkItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model shows the visible cameras in the four displays this view creates.
        /// </summary>
        private void CameraObservationPageWorkItemView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is CameraObservationPageWorkItemViewModel viewModel))
                return;

            viewModel.FirstVideoDisplay = FirstVideoDisplay;
            viewModel.SecondVideoDisplay = SecondVideoDisplay;
            viewModel.ThirdVideoDisplay = ThirdVideoDisplay;
            viewModel.FourthVideoDisplay = FourthVideoDisplay;
        }
    }
}
