/*
 * Contact list filters. None is zero, so an unset filter means None.
 */
namespace Tallavel.Access.Client.Views.Communication
{
    public enum ContactListFilter
    {
        None, // must be first
        Internal,
        Extern,
        Concierges,
        Doors,
        Group,
    }
}
