using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Workbench;

namespace Tallavel.Access.Concierge.Views.Workbench
{
    /// <summary>
    /// Interaction logic for ConciergeCallListView.xaml: the call list of the content page. A
    /// double click and the context menu reach the view model's commands from here.
    /// </summary>
    public partial class ConciergeCallListView : UserControl
    {
        public ConciergeCallListView()
        {
            InitializeComponent();
        }

        private CallListViewModel ViewModel => DataContext as CallListViewModel;

        private void CallListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel?.DoubleClickCommand.Execute(null);
        }

        /// <summary>
        /// The menu lists the actions of the call under the mouse.
        /// </summary>
        private void CallListBox_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ViewModel?.ContextActionsOpeningCommand.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
        }
    }
}
