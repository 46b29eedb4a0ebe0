/*
 * Code-behind of the address book work page; it only loads the page's XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.AddressBook
{
    public partial class AddressBookWorkPageView
    {
        public AddressBookWorkPageView()
        {
            InitializeComponent();
        }
    }
}
