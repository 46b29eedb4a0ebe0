using System;
using Tallavel.Access.ControlLibrary.Other;

namespace ValteTo.Other
{
    /// <summary>
    /// Raised by the widget view handler to ask the window for another view.
    /// </summary>
    public class ViewModeChangedEventArgs : EventArgs
    {
        public ViewModeChangedEventArgs(ClientView clientView)
        {
            this.ClientView = clientView;
        }

        public ClientView ClientView { get; }
    }
}
