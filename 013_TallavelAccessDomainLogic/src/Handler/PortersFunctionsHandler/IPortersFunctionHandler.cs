using System;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    /// <summary>
    /// The porter's desk video functions of the concierge: the porter's own camera sent to the
    /// called party, and a door call's video forwarded to the called party.
    /// </summary>
    public interface IPortersFunctionHandler
    {
        event EventHandler PortersCameraPropertiesUpdated;

        bool IsConciergeCameraActive { get; }

        bool IsDoorVideoForwardingActive { get; }

        Result StartConciergeCamera(CallViewModel target);

        Result StopConciergeCamera(CallViewModel target);

        Result StartDoorVideoForwarding(in CallViewModel source, in CallViewModel target);

        Result StopDoorVideoForwarding(CallViewModel source, CallViewModel target);
    }
}
