using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.ActiveCallArea;
using Tallavel.Access.VideoReceiverModule.Controls;

namespace Tallavel.Access.Client.Views.ActiveCallArea
{
    /// <summary>
    /// Interaction logic for ClientActiveCallAreaView.xaml
    /// </summary>
    public partial class ClientActiveCallAreaView : UserControl
    {
        /// <summary>
        /// Loads the XAML; the code-behind hands double clicks and the shown video displays to the view model.
        /// </summary>
        public ClientActiveCallAreaView()
        {
            InitializeComponent();
        }

        private ActiveCallAreaViewModel ViewModel => DataContext as ActiveCallAreaViewModel;

        private void CallButton_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel?.DoubleClickCommand.Execute(((Button)sender).CommandParameter);
        }

        /// <summary>
        /// A video display reaches the view model while it is shown (the call has video) and leaves it when hidden.
        /// </summary>
        private void VideoDisplay_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel is not { } viewModel)
                return;

            var control = (bool)e.NewValue ? (VideoDisplayControl)sender : null;
            if (ReferenceEquals(sender, SourceVideoDisplay))
                viewModel.VideoDisplayControl = control;
            else
                viewModel.TargetVideoDisplayControl = control;
        }
    }
}
