using System;
using Tallavel.Access.ControlLibrary.Other;

namespace ValteTo.Other
{
    /// <summary>
    /// Raised by the client mode handler when the view of the window changes.
    /// </summary>
    public class ClientViewChangedEventArgs : EventArgs
    {
        public ClientViewChangedEventArgs(ClientView newClientView)
        {
            this.NewClientView = newClientView;
        }

        public ClientView NewClientView { get; }
    }
}
