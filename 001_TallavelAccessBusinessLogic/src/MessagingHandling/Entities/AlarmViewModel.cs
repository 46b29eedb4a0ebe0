/*
 * Extends a text message with an alarm type fixed at construction and a list of actions attached
 * to the alarm.
 */
using System.Collections.ObjectModel;

namespace Tallavel.Access.BusinessLogic.MessagingHandling.Entities
{
    public class AlarmViewModel : TextMessageViewModel
    {
        /// <summary>
        /// A plain Collection, so adding actions raises no change notification.
        /// </summary>
        public Collection<AlarmAction> AlarmActions { get; } = new Collection<AlarmAction>();
        
        public AlarmViewModel(string source, AlarmType alarmType) : base(source)
        {
            AlarmType = alarmType;
        }

        public AlarmType AlarmType { get; }
    }
}
