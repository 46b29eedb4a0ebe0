using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientAlarmBarView.xaml
  /// </summary>
  public partial class ClientAlarmBarView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientAlarmBarView
    /// </summary>
    public ClientAlarmBarView()
    {
      // Loads the markup, which holds only an empty Grid.
      InitializeComponent();
    }
    #endregion
  }
}
