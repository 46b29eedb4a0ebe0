using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Widget
{
  /// <summary>
  /// Interaction logic for ClientWidgetActiveCallAreaView.xaml
  /// </summary>
  public partial class ClientWidgetActiveCallAreaView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientWidgetActiveCallAreaView
    /// </summary>
    public ClientWidgetActiveCallAreaView()
    {
      // LeftBackground is null until this call returns.
      InitializeComponent();
    }
    #endregion
  }
}
