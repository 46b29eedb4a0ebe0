/*
 * Call list view model of the concierge workbench that accepts drag and drop. Dropping a contact
 * card onto an existing call tries to hand that call on to the contact's number. Dropping a card
 * anywhere else in the list starts a new call. The call handler from the base class decides
 * whether each action is allowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.Concierge.ViewModels.Workbench
{
    public sealed class ConciergeCallListViewModel : CallListViewModel
    {
        public ConciergeCallListViewModel(ILogger                  logger,
                                          AppCommons               appCommons,
                                          Dispatcher               dispatcher,
                                          IMessageManager          messageManager,
                                          ISessionContainer        sessionContainer,
                                          IContextMenuFactory      contextMenuFactory)
            : base(logger,
                   appCommons,
                   dispatcher,
                   messageManager,
                   sessionContainer,
                   contextMenuFactory)
        {
            DropIsAllowed = true;

            DroppedCommand = new SmartRelayCommand<DragDropObject>(ExecuteDroppedCommand);
        }

        private void ExecuteDroppedCommand(DragDropObject dragDropObject)
        {
            // Only contact cards are handled; a null drop object or any other dragged item is
            // ignored.
            if (!(dragDropObject?.DragObject is VCardViewModel vCard))
            {
                return;
            }

            if (dragDropObject.DropObject is CallViewModel call)
            {
                // A door card, the call's own number compared case-insensitively (say card 201
                // dropped on a call with 201), or a contact already in a call leaves the call as
                // it is.
                if (vCard.EntityType == VCardViewModelType.Doors)
                {
                    return;
                }

                if (call.CallNumber.Equals(vCard.CallNumber,
                                           StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (vCard.VCardStatus == VCardViewModelStatus.InCall)
                {
                    return;
                }

                // Unattended transfer is tried first and deflection is the fallback; if neither is
                // allowed, the drop has no effect.
                if (CallHandler.CanUnattendedCallTransfer(call,
                                                          vCard.CallNumber))
                {
                    CallHandler.UnattendedCallTransfer(call,
                                                       vCard.CallNumber);
                }
                else
                {
                    if (CallHandler.CanDeflectCall(call))
                    {
                        CallHandler.DeflectCall(call,
                                                vCard.CallNumber);
                    }
                }
            }
            else
            {
                // A drop that does not land on a call, such as one on empty list space, dials the
                // card's number when the handler permits it.
                if (!CallHandler.CanCall(vCard.CallNumber))
                {
                    return;
                }

                CallHandler.InitiateCall(vCard.CallNumber);
            }
        }
    }
}
