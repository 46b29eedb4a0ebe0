/*
 * Keeps received text messages and alarms in observable collections and exposes two events for new
 * items. The protected On methods raise these events, passing the given event args through, and do
 * nothing when no handler is attached.
 */
using System.Collections.ObjectModel;
using Tallavel.Access.BusinessLogic.MessagingHandling.Entities;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.MessagingHandling
{
    internal partial class MessagingHandler : IMessagingHandler
    {
        public event ItemEventHandler<TextMessageViewModel> TextMessageReceived;
        public event ItemEventHandler<AlarmViewModel> AlarmReceived;
        /// <summary>
        /// One logger shared by all instances of this class.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        public ObservableCollection<TextMessageViewModel> TextMessages { get; } = new ObservableCollection<TextMessageViewModel>();
        public ObservableCollection<AlarmViewModel> Alarms { get; } = new ObservableCollection<AlarmViewModel>();

        protected virtual void OnTextMessageReceived(EventArgs<TextMessageViewModel> e)
        {
            TextMessageReceived?.Invoke(this, e);
        }

        protected virtual void OnAlarmReceived(EventArgs<AlarmViewModel> e)
        {
            AlarmReceived?.Invoke(this, e);
        }
    }
}
