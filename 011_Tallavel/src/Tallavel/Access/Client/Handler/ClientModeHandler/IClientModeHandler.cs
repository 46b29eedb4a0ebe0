/*
 * Contract for reading and setting the client mode and view, with one event raised when each of
 * them changes.
 */
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Basics;

namespace Tallavel.Access.Client.Handler.ClientModeHandler
{
    public interface IClientModeHandler : IBaseHandler
    {
        event ItemEventHandler<ClientMode> ClientModeChanged;
        ClientMode CurrentClientMode { get; set; }
        ClientView CurrentClientView { get; set; }
        event ItemEventHandler<ClientView> ClientViewModeChanged;
    }
}
