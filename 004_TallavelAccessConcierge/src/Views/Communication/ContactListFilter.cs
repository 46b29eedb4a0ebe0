/*
 * Names the six communication contact filter choices, None through Group.
 */
namespace Tallavel.Access.Concierge.Views.Communication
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
