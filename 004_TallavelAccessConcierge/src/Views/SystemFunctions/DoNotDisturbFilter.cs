/*
 * Names the seven do-not-disturb filter choices, All through Active.
 */
namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    internal enum DoNotDisturbFilter
    {
        All,
        Favorites,
        Internal,
        Doors,
        Concierge,
        Groups,
        Active
    }
}
