using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Widget
{
  /// <summary>
  /// Interaction logic for ClientWidgetView.xaml
  /// </summary>
  public partial class ClientWidgetView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientWidgetView
    /// </summary>
    public ClientWidgetView()
    {
      // ActiveCallAreaControl and LeftBackground exist only after this call.
      InitializeComponent();
    }
    #endregion
  }
}
