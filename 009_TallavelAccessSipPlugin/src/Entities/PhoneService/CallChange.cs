/*
 * Kinds of change a call can undergo: added, updated or removed.
 */
namespace Tallavel.Access.SipPlugin.Entities.PhoneService
{
    public enum CallChange
    {
        Added,
        Updated,
        Removed
    }
}
