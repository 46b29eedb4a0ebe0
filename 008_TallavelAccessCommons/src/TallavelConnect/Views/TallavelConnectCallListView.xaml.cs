using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    public partial class TallavelConnectCallListView : UserControl
    {
        /// <summary>
        /// Selection, double-click and the context menu items are bound in XAML; the focus and the
        /// opening of the context menu reach the view model's commands from here.
        /// </summary>
        public TallavelConnectCallListView()
        {
            this.InitializeComponent();
        }

        private void CallListGrid_OnGotFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as TallavelConnectCallListViewModel)?.GotFocusCommand.Execute(null);
        }

        /// <summary>
        /// The menu is built for the call it is opened on; a right click selects that row first.
        /// </summary>
        private void CallListGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (this.DataContext as TallavelConnectCallListViewModel)?.ContextActionsOpeningCommand.Execute(this.CallListGrid.SelectedItem);
        }
    }
}
