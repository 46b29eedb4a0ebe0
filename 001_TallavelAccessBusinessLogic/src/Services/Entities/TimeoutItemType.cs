/*
 * Kinds of item a timeout can be registered for.
 */
namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    public enum TimeoutItemType
    {
        StatePoint,
        CallFieldItem,
        DoorCall,
        SystemReLogOn,
    }
}
