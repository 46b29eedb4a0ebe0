using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientWorkItemMenuView.xaml
  /// </summary>
  public partial class ClientWorkItemMenuView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientWorkItemMenuView
    /// </summary>
    public ClientWorkItemMenuView()
    {
      // Creates the menu items, including ContactListPageMenuItem and ToggleViewMenuItem, from the
      // markup.
      InitializeComponent();
    }
    #endregion
  }
}
