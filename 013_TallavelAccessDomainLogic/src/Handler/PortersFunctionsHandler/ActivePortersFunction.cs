/*
 * Holds the state of one porters function bound to a call: camera or video type, the call's id,
 * the source and target video entities, the id and type of the last request sent, and pause flags.
 * Instances come only from Create, because the constructor is private. ToString gives the one-line
 * form used in log messages.
 */
using System;
using Tallavel.Access.DomainLogic.Handler.CallHandler;

namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    internal class ActivePortersFunction
    {
        private ActivePortersFunction(CallViewModel callViewModel, ActivePortersFunctionType activeType)
        {
            CallViewModel = callViewModel;
            // The id is taken from the view model once, here; the handler uses it as its
            // dictionary key and to look entries up by call.
            CallId = CallViewModel.Id;

            ActiveType = activeType;
        }

        public ActivePortersFunctionType ActiveType { get; set; }
        public string CallId { get; set; }
        public CallViewModel CallViewModel { get; }
        public string VideoSource { get; set; }
        public string VideoTarget { get; set; }
        /// <summary>
        /// Each start or stop request overwrites this id, so only the response to the latest
        /// request can be matched back to this entry.
        /// </summary>
        public Guid PortersRequestId { get; set; }
        public PortersFunctionRequestType RequestType { get; set; }
        public bool IsPortersCameraPaused { get; set; }
        public bool IsPortersCameraPausedChangeRequested { get; set; }

        public static ActivePortersFunction Create(CallViewModel callViewModel, ActivePortersFunctionType activeType)
        {
            return new ActivePortersFunction(callViewModel, activeType);
        }

        public override string ToString()
        {
            return $"['CallId {CallId} - {ActiveType} - Source {VideoSource} - Target {VideoTarget}']";
        }
    }
}
