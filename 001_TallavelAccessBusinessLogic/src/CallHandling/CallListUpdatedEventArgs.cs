/*
 * Carries a call list change and the affected call's view model to event handlers; both values are
 * fixed at construction.
 */
namespace Tallavel.Access.BusinessLogic.CallHandling
{
    using System;

    public class CallListUpdatedEventArgs : EventArgs
    {
        public CallListUpdatedEventArgs(CallListUpdate update, CallViewModel callViewModel)
        {
            Update = update;
            this.CallViewModel = callViewModel;
        }

        public CallListUpdate Update { get; }

        public CallViewModel CallViewModel { get; }
    }
}
