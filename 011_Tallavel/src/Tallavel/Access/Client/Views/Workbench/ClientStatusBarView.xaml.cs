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
  }
}
