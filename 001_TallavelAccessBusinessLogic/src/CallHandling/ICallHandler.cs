/*
 * Contract for call logic: the calls in CallList, the one ActiveCall, and the user's current
 * selection of call, contact, mode and selection type. Each of the four selection properties has
 * its own change event, and CallListUpdated and CallDataUpdated cover the list and the call data.
 * Most actions take the CallViewModel they act on, and several have a matching Can query.
 */
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.Other;
using System;
using System.Collections.ObjectModel;

namespace Tallavel.Access.BusinessLogic.CallHandling
{
    public interface ICallHandler
    {
        event EventHandler SelectedCallChanged;

        event EventHandler SelectedContactChanged;

        event EventHandler<EventArgs<SelectionMode>> CurrentModeChanged;

        event EventHandler<EventArgs<SelectionType>> CurrentSelectionTypeChanged;

        event EventHandler<CallListUpdatedEventArgs> CallListUpdated;

        event EventHandler CallDataUpdated;

        CallViewModel ActiveCall { get; set; }

        ContactViewModel SelectedContact { get; set; }

        CallViewModel SelectedCall { get; set; }

        SelectionMode CurrentMode { get; set; }

        SelectionType CurrentSelectionType { get; set; }

        /// <summary>
        /// An ObservableCollection, so it raises CollectionChanged on adds and removes alongside
        /// CallListUpdated.
        /// </summary>
        ObservableCollection<CallViewModel> CallList { get; }

        string DirectDialNumber { get; set; }

        void Reset();

        void Dial(int accessUserId, string callNumber);

        /// <summary>
        /// CanCall has a contact overload and a parameterless one, while Dial takes an access user
        /// id and a number rather than a contact.
        /// </summary>
        bool CanCall(ContactViewModel contact);

        bool CanCall();

        void Accept(CallViewModel callViewModel);

        bool CanAcceptCall(CallViewModel callViewModel);

        bool CanForward(CallViewModel callViewModel);

        bool CanExecuteRedirection(CallViewModel callViewModel);

        bool CanHangup(CallViewModel callViewModel);

        bool CanUnholdCall(CallViewModel callViewModel);

        void HoldCall(CallViewModel callViewModel);

        void HoldCallForTransfer(CallViewModel callViewModel);

        void UnholdCall(CallViewModel callViewModel);

        void TransferCall(CallViewModel source, CallViewModel target);

        void HangupCall(CallViewModel callViewModel);

        void DirectDial();

        void DeflectCall(CallViewModel selectedCall, ContactViewModel selectedContact);

        void MuteMicrophone(CallViewModel selectedCall, bool mute);

        void UpdateRenderVolume(int volume);

        void UpdateTelephonyDevice(TelephonyDevice device);

        bool CanHoldCall(CallViewModel callViewModel);

        void CancelForward();
    }
}
