using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ninject;
using Tallavel.Access.Client.ViewModels.Video;
using Tallavel.Access.ClientShared.ViewModels.Video;
using Tallavel.Access.VideoReceiverModule.Controls;

namespace Tallavel.Access.Client.Views.Video
{
  public partial class CameraObservationPageWorkItemView
  {
    /// <summary>
    /// Loads the XAML layout; the code-behind hands the shown video displays and double clicks to the view model.
    /// </summary>
    public CameraObservationPageWorkItemView()
    {
      InitializeComponent();
    }

    private CameraObservationPageWorkItemViewModel ViewModel => DataContext as CameraObservationPageWorkItemViewModel;

    /// <summary>
    /// A slot's display reaches the view model while it is shown (its camera exists) and leaves it when hidden.
    /// </summary>
    private void VideoDisplay_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (ViewModel is not { } viewModel)
        return;

      var control = (bool)e.NewValue ? (VideoDisplayControl)sender : null;
      if (ReferenceEquals(sender, FirstVideoDisplay))
        viewModel.FirstVideoDisplay = control;
      else if (ReferenceEquals(sender, SecondVideoDisplay))
        viewModel.SecondVideoDisplay = control;
      else if (ReferenceEquals(sender, ThirdVideoDisplay))
        viewModel.ThirdVideoDisplay = control;
      else
        viewModel.FourthVideoDisplay = control;
    }

    private void CameraButton_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ViewModel?.VideoControlDoubleClickCommand.Execute(((Button)sender).CommandParameter);
    }
  }
}
