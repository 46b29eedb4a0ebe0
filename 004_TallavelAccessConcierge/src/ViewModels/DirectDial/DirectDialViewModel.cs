/*
 * Backs a direct-dial input box. Every assignment to EnteredPhoneNumber is broadcast as a
 * communication-selection message, and a relay command dials the number through the session's call
 * handler. When the number belongs to a known contact, the contact's vCard entity type decides
 * whether dialing is allowed; otherwise the number alone decides. A call-list subscription clears
 * the input when a call-state update reports an unhandled call, and PageClosing must be called to
 * drop that subscription.
 */
using System.Linq;
using System.Windows.Input;
using Ninject.Extensions.Logging;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Concierge.ViewModels.DirectDial
{
	public sealed class DirectDialViewModel : NotificationLoggingBase
	{
		private readonly ICallHandler callHandler_;
		private readonly IVCardHandler vCardHandler_;
		private readonly IMessageManager messageManager_;
		private string enteredPhoneNumber_;

		public DirectDialViewModel(ILogger logger, ISessionContainer sessionContainer, IMessageManager messageManager) 
			: base(logger)
		{
			messageManager_ = messageManager;
			callHandler_ = sessionContainer.GetCallHandler();
			vCardHandler_ = sessionContainer.GetVCardHandler();

			DirectDialCommand = new RelayCommand(OnDirectDialExecute, CanUseDirectDialExecute);

			messageManager_.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);
		}

		public ICommand DirectDialCommand { get; }

		public string EnteredPhoneNumber
		{
			get { return enteredPhoneNumber_; }
			set
			{
				enteredPhoneNumber_ = value;
				OnPropertyChanged(nameof(EnteredPhoneNumber));
				// Sent on every assignment, including the clearing after a call is started, so
				// listeners also receive the empty selection.
				messageManager_.Send(
					CommunicationSelectionChangedMessage.Create(
						this,
						SelectionType.DirectDialPhoneNumber,
						value));
			}
		}

		public void PageClosing()
		{
			messageManager_?.Unsubscribe<CallHandlerCallListUpdatedMessage>(this);
		}

		private bool CanUseDirectDialExecute(object parameter)
		{
			// Null or empty input disables the command without consulting either handler.
			if (string.IsNullOrEmpty(EnteredPhoneNumber)) 
				return false;

			// Uses the first vCard whose CallNumber is exactly equal to the input, so a
			// differently formatted number counts as no match and falls through to the number-only
			// check.
			var vCardViewModel = vCardHandler_.VCards.FirstOrDefault(x => x.CallNumber == EnteredPhoneNumber);
			if (vCardViewModel != null)
			{
				return callHandler_.CanCall(vCardViewModel.EntityType, EnteredPhoneNumber);
			}

			return callHandler_.CanCall(EnteredPhoneNumber);
		}

		private void OnDirectDialExecute(object parameter)
		{
			// Checked again because Execute can be invoked without the command's CanExecute having
			// been queried.
			if (!CanUseDirectDialExecute(parameter))
				return;

			callHandler_.InitiateCall(EnteredPhoneNumber);
			// Resets the input after starting the call; because this goes through the setter, the
			// selection message is sent again.
			EnteredPhoneNumber = string.Empty;
		}

		private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
		{
			// Other kinds of call-list updates, and updates without a call view model, leave the
			// input untouched.
			if (message.CallListUpdate == CallListUpdate.CallStateUpdated)
			{
				if (message.CallViewModel != null && message.CallViewModel.State == CallViewModelState.UnHandled)
				{
					// Reset EnteredPhoneNumber if ever something else is dialed in parallel and the DirectDial call is merged with 
					// the just dialed call. We don't need that, so we want the circuit restarted
					EnteredPhoneNumber = string.Empty;
				}
			}
		}
	}
}
