using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ShortcutBarView.xaml
  /// </summary>
  public partial class ShortcutBarView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ShortcutBarView
    /// </summary>
    public ShortcutBarView()
    {
      // Loads the markup, which holds only an empty Grid.
      InitializeComponent();
    }
    #endregion
  }
}
