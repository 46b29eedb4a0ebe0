using System;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Logging;

namespace ValteTo.Other
{
    /// <summary>
    /// Keeps the current mode and view and raises the change events. Bound as a singleton, so the
    /// window and every view model see the same values.
    /// </summary>
    public class ClientModeHandler : IClientModeHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private ClientMode clientMode;
        private ClientView clientView;

        public event EventHandler<ClientModeChangedEventArgs> ClientModeChangedEvent;

        public event EventHandler<ClientViewChangedEventArgs> ClientViewChangedEvent;

        public ClientMode ClientMode
        {
            get => this.clientMode;
            set
            {
                // A repeated value raises nothing, so listeners see real changes only.
                if (this.clientMode == value)
                {
                    return;
                }

                logger.Debug("Changing client mode from '{0}' to '{1}'", this.clientMode, value);

                // The field is updated before the event, so handlers reading ClientMode already
                // get the new value.
                this.clientMode = value;
                this.ClientModeChangedEvent?.Invoke(this, new ClientModeChangedEventArgs(value));
            }
        }

        public ClientView ClientView
        {
            get => this.clientView;
            set
            {
                if (this.clientView == value)
                {
                    return;
                }

                logger.Debug("Changing client view from '{0}' to '{1}'", this.clientView, value);

                this.clientView = value;
                this.ClientViewChangedEvent?.Invoke(this, new ClientViewChangedEventArgs(value));
            }
        }
    }
}
