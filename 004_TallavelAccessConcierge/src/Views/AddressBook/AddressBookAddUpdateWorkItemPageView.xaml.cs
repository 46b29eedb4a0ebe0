/*
 * Code-behind for the address book add/update page; its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using Tallavel.Access.ControlLibrary.Controls;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.AddressBook
{
    /// <summary>
    /// Interaction logic for AddressBookAddUpdateWorkItemPageView.xaml
    /// </summary>
    public partial class AddressBookAddUpdateWorkItemPageView : UserControl
    {
        public AddressBookAddUpdateWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
