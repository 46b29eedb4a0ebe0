/*
 * Code-behind that only loads the page's XAML layout.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.SystemFunctions
{
  public partial class CallReroutingPageWorkItemView
  {
    public CallReroutingPageWorkItemView()
    {
      InitializeComponent();
    }
  }
}
