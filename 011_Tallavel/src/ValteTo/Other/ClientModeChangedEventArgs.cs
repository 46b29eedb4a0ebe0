using System;
using Tallavel.Access.ControlLibrary.Other;

namespace ValteTo.Other
{
    /// <summary>
    /// Raised by the client mode handler when the layout mode changes.
    /// </summary>
    public class ClientModeChangedEventArgs : EventArgs
    {
        public ClientModeChangedEventArgs(ClientMode newClientMode)
        {
            this.NewClientMode = newClientMode;
        }

        public ClientMode NewClientMode { get; }
    }
}
