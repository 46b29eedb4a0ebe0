using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientCallListView.xaml
  /// </summary>
  public partial class ClientCallListView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientCallListView
    /// </summary>
    public ClientCallListView()
    {
      // Loads the markup, which holds only an empty Grid.
      InitializeComponent();
    }
    #endregion
  }
}
