/*
 * Lets a call be handed to a contact by drag and drop. The constructor wires DroppedCommand to
 * ExecuteDroppedCommand and turns dropping on. Each drop of a CallViewModel onto a VCardViewModel
 * goes to the session's call handler, which first tries to deflect the call and otherwise tries an
 * unattended transfer.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using System;
using System.Windows.Threading;

namespace Tallavel.Access.Concierge.ViewModels.Communication
{
	public sealed class ConciergeContactListPageWorkItemViewModel
		: ContactListPageWorkItemViewModel
	{
		#region Private Field

		/// <summary>
		/// Taken once from the session container in the constructor and used for both the
		/// capability checks and the actions.
		/// </summary>
		private readonly ICallHandler callHandler_;

		#endregion Private Field

		#region Constructor

		public ConciergeContactListPageWorkItemViewModel(
			ILogger logger,
			Dispatcher dispatcher,
			SharedData sharedData,
			AppCommons appCommons,
			ISessionContainer sessionContainer,
			IMessageManager messageManager,
			IContextMenuFactory contextMenuFactory)
			: base(
				  logger,
				  dispatcher,
				  sharedData,
				  appCommons,
				  sessionContainer,
				  messageManager,
				  contextMenuFactory)
		{
			callHandler_ = sessionContainer.GetCallHandler();
			DroppedCommand = new SmartRelayCommand<DragDropObject>(
				ExecuteDroppedCommand
			);
			DropIsPossible = true;
		}

		#endregion Constructor

		#region Public Method

		/// <summary>
		/// Returns silently whenever the drop is not a call onto an eligible contact card, so a
		/// wrong drop has no effect and raises no error.
		/// </summary>
		public void ExecuteDroppedCommand(DragDropObject dragDropObject)
		{
			if (dragDropObject == null)
			{
				return;
			}

			if (dragDropObject.DragObject == null || dragDropObject.DropObject == null)
			{
				return;
			}

			// The pattern match rejects any drop target other than a contact card, such as a call
			// dropped onto another call.
			if (!(dragDropObject.DropObject is VCardViewModel dropVCardViewModel))
			{
				return;
			}

			if (!(dragDropObject.DragObject is CallViewModel dragCallViewModel))
			{
				return;
			}

			// Check prerequisite
			if (dropVCardViewModel.IsUserVCard ||
				dropVCardViewModel.EntityType == VCardViewModelType.VirtualOwner ||
				dropVCardViewModel.CallNumber.Equals(
					dragCallViewModel.CallNumber,
					StringComparison.OrdinalIgnoreCase
				) ||
				dropVCardViewModel.IsDoNotDisturbed ||
				dropVCardViewModel.VCardStatus == VCardViewModelStatus.NotRegistered
			)
			{
				// Is not permitted, invalid
				return;
			}

			// Deflection is tried first. Only when it is not allowed is an unattended transfer
			// tried, and if neither is allowed the drop is ignored.
			if (callHandler_.CanDeflectCall(dragCallViewModel))
			{
				callHandler_.DeflectCall(dragCallViewModel, dropVCardViewModel.CallNumber);
			}
			else if (callHandler_.CanUnattendedCallTransfer(
				dragCallViewModel,
				dropVCardViewModel.CallNumber
			))
			{
				callHandler_.UnattendedCallTransfer(
					dragCallViewModel,
					dropVCardViewModel.CallNumber
				);
			}
		}

		#endregion Public Method
	}
}
