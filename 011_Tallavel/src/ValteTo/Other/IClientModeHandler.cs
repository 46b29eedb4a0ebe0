using System;
using Tallavel.Access.ControlLibrary.Other;

namespace ValteTo.Other
{
    /// <summary>
    /// Holds the layout mode and the view of the softphone window, shared by the window and the
    /// view models. Each setter raises its event only when the value actually changes.
    /// </summary>
    public interface IClientModeHandler
    {
        event EventHandler<ClientModeChangedEventArgs> ClientModeChangedEvent;

        event EventHandler<ClientViewChangedEventArgs> ClientViewChangedEvent;

        ClientMode ClientMode { get; set; }

        ClientView ClientView { get; set; }
    }
}
