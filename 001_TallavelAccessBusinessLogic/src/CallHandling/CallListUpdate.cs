/*
 * Kind of change made to a call list; each alias shares one of the three base values.
 */
namespace Tallavel.Access.BusinessLogic.CallHandling
{
    public enum CallListUpdate
    {
        Added,

        Removed,

        Updated,

        // Names the view models use.
        ADDED = Added,
        CallAdded = Added,
        REMOVED = Removed,
        CallRemoved = Removed,
        StateChanged = Updated,
    }
}
