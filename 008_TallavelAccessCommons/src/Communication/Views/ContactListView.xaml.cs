using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Commons.Communication.ViewModels;

namespace Tallavel.Access.Commons.Communication.Views
{
    /// <summary>
    /// The contact list of a communication page; its data context is a ContactListViewModel.
    /// </summary>
    public partial class ContactListView : UserControl
    {
        public ContactListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus or a picked row makes the list's contact the call handler's selection type.
        /// </summary>
        private void GridContactList_OnSelection(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ContactListViewModel)?.GotFocusCommand.Execute(null);
        }

        /// <summary>
        /// The menu is built for the contact it is opened on; a right click selects that row first.
        /// </summary>
        private void GridContactList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (this.DataContext as ContactListViewModel)?.ContextActionsOpeningCommand.Execute(this.GridContactList.SelectedItem);
        }
    }
}
