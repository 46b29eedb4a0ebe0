using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientStatusBarView.xaml
  /// </summary>
  public partial class ClientStatusBarView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientStatusBarView
    /// </summary>
    public ClientStatusBarView()
    {
      // StatusBarComboBox and the other named controls exist only after this call.
      InitializeComponent();
    }
    #endregion

    /// <summary>
    /// The entries act as commands (log off, away, redirection, help, about): the selection is cleared once
    /// the list closes, so the same entry can be chosen again.
    /// </summary>
    private void ComboBox_OnDropDownClosed(object sender, System.EventArgs e)
    {
      ((ComboBox)sender).SelectedItem = null;
    }
  }
}
