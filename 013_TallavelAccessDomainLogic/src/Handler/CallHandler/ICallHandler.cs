/*
 * Lets view models drive telephony through one interface. The current calls are an observable
 * collection that lists can bind to. Callers can read and set SelectedCall, and OperationMode is
 * read-only, its changes announced by OperationModeChanged. Most actions come paired with a Can
 * method taking the same arguments, so a command can query availability before invoking the
 * action.
 */
using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// Call control: the calls of the call field, the selected call, and the SIP operations on
    /// them (place, accept, hang up, hold, swap, deflect, transfer, mute).
    /// </summary>
    public interface ICallHandler
    {
        event EventHandler OperationModeChanged;

        event EventHandler VCardOperationExecuted;

        ObservableCollection<CallViewModel> CurrentCallList { get; }

        CallViewModel SelectedCall { get; set; }

        OperationMode OperationMode { get; }

        bool CanHangUp();

        void HangUpCall(CallViewModel callToHangUp);

        bool CanCall(string callNumber);

        /// <summary>
        /// This overload also receives the kind of address book entry the number belongs to.
        /// </summary>
        bool CanCall(VCardViewModelType entityType, string callNumber);

        void InitiateCall(string number);

        bool CanAcceptCall(CallViewModel callToAccept);

        void AcceptCall(CallViewModel callToAccept);

        bool CanHoldCall(CallViewModel callToHold);

        void HoldCall(CallViewModel callToHold);

        bool CanActivateCall(CallViewModel callToActivate);

        bool CanSwapCalls(CallViewModel sourceCall, CallViewModel targetCall);

        void SwapCalls(CallViewModel sourceCall, CallViewModel targetCall);

        void ActivateCall(CallViewModel callToActivate);

        void DeflectCall(CallViewModel callToDeflect);

        /// <summary>
        /// Deflection is offered with or without an explicit target number; CanDeflectCall checks
        /// only the call, not a number.
        /// </summary>
        void DeflectCall(CallViewModel callToDeflect, string callNumber);

        void CancelDeflectCall(CallViewModel callToDeflect);

        bool CanDeflectCall(CallViewModel callToDeflect);

        bool CanTransferCall(CallViewModel source, CallViewModel target);

        void TransferCall(CallViewModel source, CallViewModel target);

        void CancelTransfer();

        /// <summary>
        /// Unattended transfer has two target forms, a dialled number or another call, each with
        /// its own check.
        /// </summary>
        bool CanUnattendedCallTransfer(CallViewModel source, string targetCallNumber);

        void UnattendedCallTransfer(CallViewModel source, string targetCallNumber);

        bool CanUnattendedCallTransfer(CallViewModel source, CallViewModel target);

        void UnattendedCallTransfer(CallViewModel source, CallViewModel target);

        /// <summary>
        /// index picks one device among those of the chosen kind: render for playback or capture
        /// for recording.
        /// </summary>
        void UpdateCommunicationDevice(CommunicationDeviceToUpdate deviceToUpdate, int index);

        void MuteCall(CallViewModel callViewModel);

        void UnMuteCall(CallViewModel callViewModel);

        /// <summary>
        /// Ends every open call (log-off, application close).
        /// </summary>
        void CloseAllCalls();
    }
}
