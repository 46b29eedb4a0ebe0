using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientServicePanelView.xaml
  /// </summary>
  public partial class ClientServicePanelView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientServicePanelView
    /// </summary>
    public ClientServicePanelView()
    {
      // Builds the call, door and light buttons that are declared in the markup.
      InitializeComponent();
    }
    #endregion
  }
}
