/*
 * Immutable event data for a request to open the address-book add/update page, carrying the mode,
 * the vCard to work on and a failure flag, built only through the static factory because the
 * constructor is private.
 */
using System;

using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.ClientShared.ViewModels.AddressBook
{
    public class AddUpdatePageRequestedEventArgs : EventArgs
    {
        private AddUpdatePageRequestedEventArgs(RequestedMode requestedMode, VCardViewModel vCardViewModel, bool hasFailed)
        {
            RequestedMode = requestedMode;
            VCardViewModel = vCardViewModel;
            HasFailed = hasFailed;
        }

        public RequestedMode RequestedMode { get; }

        public VCardViewModel VCardViewModel { get; }

        public bool HasFailed { get; }

        /// <summary>
        /// Callers that omit hasFailed get a non-failed request, so only a caller that passes true
        /// sets HasFailed.
        /// </summary>
        public static AddUpdatePageRequestedEventArgs Create(RequestedMode requestedMode, VCardViewModel vCardViewModel, bool hasFailed = false)
        {
            return new AddUpdatePageRequestedEventArgs(requestedMode, vCardViewModel, hasFailed);
        }
    }
}
