/*
 * Contract for text messages and alarms: a Create method builds an empty view model, the caller
 * fills it in and passes it to the matching async Send method, which returns a bool. Received
 * items raise an item event and are held in observable collections that views can bind to.
 */
using Tallavel.Access.BusinessLogic.MessagingHandling.Entities;
using Tallavel.Access.BusinessLogic.Other;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Tallavel.Access.BusinessLogic.MessagingHandling
{
    public interface IMessagingHandler
    {
        event ItemEventHandler<TextMessageViewModel> TextMessageReceived;
        event ItemEventHandler<AlarmViewModel> AlarmReceived;

        ObservableCollection<TextMessageViewModel> TextMessages { get; }

        ObservableCollection<AlarmViewModel> Alarms { get; }

        TextMessageViewModel CreateTextMessageViewModel();

        AlarmViewModel CreateAlarmViewModel(AlarmType alarmType);

        void ArchiveAlarm(AlarmViewModel alarmViewModel);

        Task<bool> SendTextMessage(TextMessageViewModel textMessageViewModel);

        Task<bool> SendAlarm(AlarmViewModel alarmViewModel);
    }
}
