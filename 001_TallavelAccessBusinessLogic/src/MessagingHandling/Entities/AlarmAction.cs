/*
 * Describes one alarm action as a type plus content and target strings that start empty rather
 * than null.
 */
namespace Tallavel.Access.BusinessLogic.MessagingHandling.Entities
{
    public class AlarmAction
    {
        public AlarmActionType ActionType { get; set; }
        public string Content { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
    }
}
