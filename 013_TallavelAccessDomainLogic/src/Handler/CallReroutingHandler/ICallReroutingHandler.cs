using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Basics;

namespace Tallavel.Access.DomainLogic.Handler.CallReroutingHandler
{
    /// <summary>
    /// The call rerouting (forwarding) state points. A value reads "target,seconds,timedOrBusy":
    /// seconds -1 forwards at once, 0 is off, above 0 forwards after that delay; an empty value
    /// switches forwarding off.
    /// </summary>
    public interface ICallReroutingHandler
    {
        /// <summary>
        /// Raised with the request id when the server answered a set request.
        /// </summary>
        event ItemEventHandler<Guid> CallReroutingViewModelItemSwitched;

        /// <summary>
        /// Raised when the server reported a new value of an item.
        /// </summary>
        event ItemEventHandler<CallReroutingViewModel> CallReroutingViewModelUpdated;

        ObservableCollection<CallReroutingViewModel> CallReroutingViewModelItemList { get; }

        void DeactivateCallRerouting(CallReroutingViewModel viewModel);

        void ActivateCallRerouting(CallReroutingViewModel viewModel, string value);

        Result RetrieveCallReroutingViewModelItemList();

        Result AddToFavorites(CallReroutingViewModel item);

        Result RemoveFromFavorites(CallReroutingViewModel item);
    }
}
