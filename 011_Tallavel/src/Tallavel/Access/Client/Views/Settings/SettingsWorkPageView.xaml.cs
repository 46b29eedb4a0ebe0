/*
 * Code-behind for the work settings page that only loads its XAML.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
  public partial class SettingsWorkPageView : UserControl
  {
    public SettingsWorkPageView()
      => InitializeComponent();
  }
}
