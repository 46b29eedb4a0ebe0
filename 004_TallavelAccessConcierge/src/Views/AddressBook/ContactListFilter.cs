/*
 * Names the six address-book contact filter choices, None through Group.
 */
namespace Tallavel.Access.Concierge.Views.AddressBook
{
    public enum ContactListFilter
    {
        None,
        Internal,
        Extern,
        Concierges,
        Doors,
        Group
    }
}
