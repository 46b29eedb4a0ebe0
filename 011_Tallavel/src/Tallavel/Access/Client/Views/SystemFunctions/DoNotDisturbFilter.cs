/*
 * Do-not-disturb list filters. All is zero, so an unset filter means All.
 */
namespace Tallavel.Access.Client.Views.SystemFunctions
{
    internal enum DoNotDisturbFilter
    {
        All, // must be first
        Favorites,
        Internal,
        Groups,
        Active
    }
}
