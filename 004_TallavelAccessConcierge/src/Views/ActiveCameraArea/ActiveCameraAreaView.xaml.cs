using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Concierge.ViewModels.ActiveCameraArea;

namespace Tallavel.Access.Concierge.Views.ActiveCameraArea
{
    public partial class ActiveCameraAreaView
    {
        /// <summary>
        /// Only loads the XAML; controls are declared there.
        /// </summary>
        public ActiveCameraAreaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model shows the two visible cameras in the displays this view creates.
        /// </summary>
        private void ActiveCameraAreaView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is ActiveCameraAreaViewModel viewModel))
                return;

            viewModel.FirstVideoDisplay = LeftVideoDisplay;
            viewModel.SecondVideoDisplay = RightVideoDisplay;
        }
    }
}
