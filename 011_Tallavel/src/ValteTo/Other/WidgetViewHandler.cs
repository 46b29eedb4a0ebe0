using System;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Logging;

namespace ValteTo.Other
{
    /// <summary>
    /// Asks the window for the widget view when the user places a call while the widget is
    /// enabled. The window reports every view it shows through ClientViewMode, so no request is
    /// made while the widget is already shown.
    /// </summary>
    public class WidgetViewHandler : IDisposable
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISettingsHandler settingsHandler;
        private readonly ICallHandler callHandler;

        private ClientView clientViewMode;

        public WidgetViewHandler(IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.callHandler = businessHandlerFactory.CreateCallHandler();

            // Subscribed once; the module binds this class as a singleton.
            this.callHandler.CallListUpdated += this.CallHandler_CallListUpdated;
        }

        public event EventHandler<ViewModeChangedEventArgs> ClientViewModeChanged;

        /// <summary>
        /// The view the window currently shows.
        /// </summary>
        public ClientView ClientViewMode
        {
            set => this.clientViewMode = value;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.callHandler.CallListUpdated -= this.CallHandler_CallListUpdated;
            }
        }

        protected virtual void OnClientViewModeChanged(ViewModeChangedEventArgs e)
        {
            this.ClientViewModeChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Switches only if the widget is enabled, the update adds an outgoing call and no other
        /// call is in the list. With a second call the view stays unchanged.
        /// </summary>
        private void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            if (!this.settingsHandler.ApplicationSettings.UseWidget)
            {
                return;
            }

            if (e.Update != CallListUpdate.Added || e.CallViewModel == null || e.CallViewModel.IsIncoming)
            {
                return;
            }

            if (this.callHandler.CallList.Count > 1)
            {
                return;
            }

            if (this.clientViewMode == ClientView.Phone)
            {
                return;
            }

            logger.Debug("Outgoing call placed, requesting the widget view");
            this.OnClientViewModeChanged(new ViewModeChangedEventArgs(ClientView.Phone));
        }
    }
}
