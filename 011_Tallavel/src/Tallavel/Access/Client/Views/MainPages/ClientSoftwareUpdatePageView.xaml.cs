/*
 * Code-behind for the software update page that only loads its XAML.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.MainPages
{
  public partial class ClientSoftwareUpdatePageView : UserControl
  {
    public ClientSoftwareUpdatePageView() => InitializeComponent();
  }
}
