/*
 * Names the six call rerouting target filters, All through Groups.
 */
namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    internal enum CallReroutingTargetFilter
    {
        All,
        Internals,
        Externals,
        Doors,
        Concierges,
        Groups
    }
}
