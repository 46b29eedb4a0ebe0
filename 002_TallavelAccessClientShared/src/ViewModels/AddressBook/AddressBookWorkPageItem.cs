/*
 * Two enums name the address book work pages and the add or update request modes.
 */
namespace Tallavel.Access.ClientShared.ViewModels.AddressBook
{
  public enum AddressBookWorkPageItem
  {
    OverView,
    AddUpdate,
  }

  public enum RequestedMode
  {
    AddVCard,
    UpdateVCard,
  }
}
