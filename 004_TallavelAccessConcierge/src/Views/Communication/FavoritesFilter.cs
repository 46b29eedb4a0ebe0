/*
 * Names the eight favorites filter choices, from None through CallRerouting.
 */
namespace Tallavel.Access.Concierge.Views.Communication
{
    internal enum FavoritesFilter
    {
        None,
        VCard,
        DoorFunction,
        Automation,
        DoorOpener,
        DoorLight,
        Away,
        CallRerouting
    }
}
