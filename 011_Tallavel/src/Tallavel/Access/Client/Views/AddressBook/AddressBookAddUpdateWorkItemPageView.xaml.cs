/*
 * Code-behind of an address book page view that only loads its XAML.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.AddressBook
{
  public partial class AddressBookAddUpdateWorkItemPageView : UserControl
  {
    public AddressBookAddUpdateWorkItemPageView() => InitializeComponent();
  }
}
