/*
 * Code-behind that only loads this work page's XAML layout.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.SystemFunctions
{
  public partial class SystemFunctionsWorkPageView
  {
    public SystemFunctionsWorkPageView()
    {
      InitializeComponent();
    }
  }
}
