/*
 * Two actions offered on an alarm: archiving it or calling.
 */
namespace Tallavel.Access.BusinessLogic.MessagingHandling.Entities
{
    public enum AlarmActionType
    {
        Archive,

        Call,
    }
}
