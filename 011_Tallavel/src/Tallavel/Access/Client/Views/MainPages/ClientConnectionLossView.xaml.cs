using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.ClientShared.ViewModels.MainPages;

namespace Tallavel.Access.Client.Views.MainPages
{
  public partial class ClientConnectionLossView : UserControl
  {
    /// <summary>
    /// The code-behind loads the XAML and hands the password on.
    /// </summary>
    public ClientConnectionLossView() => InitializeComponent();

    private void PwdPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
      // A PasswordBox cannot bind: the typed password is handed to the view model.
      if (DataContext is ConnectionLossViewModel viewModel)
        viewModel.Password = PwdPasswordBox.Password;
    }
  }
}
