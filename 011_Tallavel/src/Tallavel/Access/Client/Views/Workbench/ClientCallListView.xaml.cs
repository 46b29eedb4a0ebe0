using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Workbench;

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
      InitializeComponent();
    }
    #endregion

    private CallListViewModel ViewModel => DataContext as CallListViewModel;

    /// <summary>
    /// A double click acts on the selected call (accept, hang up).
    /// </summary>
    private void CallListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ViewModel?.DoubleClickCommand.Execute(null);
    }

    /// <summary>
    /// The context menu is filled for the call under the mouse before it opens.
    /// </summary>
    private void CallListBox_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      ViewModel?.ContextActionsOpeningCommand.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
    }
  }
}
