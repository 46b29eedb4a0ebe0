using System.Windows.Controls;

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
    }
}
