using System;
using System.Threading.Tasks;
using Tallavel.Access.BusinessLogic.MessagingHandling.Entities;

namespace Tallavel.Access.BusinessLogic.MessagingHandling
{
    /// <summary>
    /// The messages the user writes. The server connection of this generation carries no text
    /// messages or alarms, so sending reports failure.
    /// </summary>
    internal partial class MessagingHandler
    {
        private readonly AppCommons appCommons;

        public MessagingHandler(AppCommons appCommons)
        {
            this.appCommons = appCommons;
        }

        /// <summary>
        /// An outgoing message from the logged-on user, stamped now.
        /// </summary>
        public TextMessageViewModel CreateTextMessageViewModel()
        {
            return new TextMessageViewModel(appCommons.EntityId) { TimeStamp = DateTime.Now };
        }

        public AlarmViewModel CreateAlarmViewModel(AlarmType alarmType)
        {
            return new AlarmViewModel(appCommons.EntityId, alarmType) { TimeStamp = DateTime.Now };
        }

        /// <summary>
        /// Takes the alarm out of the list of open alarms.
        /// </summary>
        public void ArchiveAlarm(AlarmViewModel alarmViewModel)
        {
            if (Alarms.Remove(alarmViewModel))
            {
                logger.Debug("Alarm '{0}' archived.", alarmViewModel.Id);
            }
        }

        public Task<bool> SendTextMessage(TextMessageViewModel textMessageViewModel) => Send(textMessageViewModel);

        public Task<bool> SendAlarm(AlarmViewModel alarmViewModel) => Send(alarmViewModel);

        private Task<bool> Send(TextMessageViewModel message)
        {
            if (!message.IsValid())
            {
                logger.Warn("Message '{0}' is incomplete, not sent.", message.Id);
                return Task.FromResult(false);
            }

            logger.Warn("Message '{0}' not sent: the server connection carries no messages.", message.Id);
            return Task.FromResult(false);
        }
    }
}
