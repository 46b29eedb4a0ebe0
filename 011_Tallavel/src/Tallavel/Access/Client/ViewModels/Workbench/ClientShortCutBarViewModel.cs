/*
 * A shortcut bar that is available only while the user is logged in and the client shows its main
 * window. It keeps its own client mode handler and re-raises IsShortCutBarAvailable when either
 * the view mode or the login state changes, so bindings recompute the combined condition.
 */
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Basics;

namespace Tallavel.Access.Client.ViewModels.Workbench
{
    public sealed class ClientShortCutBarViewModel : ShortcutBarViewModel
    {
        private readonly IClientModeHandler clientModeHandler_;

        public ClientShortCutBarViewModel(ILogger logger, Dispatcher dispatcher, ICommonsControllerFactory commonsControllerFactory, IClientHandlerFactory clientHandlerFactory, IMessageManager messageManager)
            : base(logger, dispatcher, commonsControllerFactory, messageManager)
        {
            // A handler is created from the factory for this instance, and its view mode event is
            // subscribed right away.
            clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
            clientModeHandler_.ClientViewModeChanged += ClientModeHandler_OnClientViewModeChanged;
        }

        /// <summary>
        /// For example, being logged in while the client shows another view gives false.
        /// </summary>
        public bool IsShortCutBarAvailable => clientModeHandler_.CurrentClientView == ClientView.MainWindow && IsLoggedIn;

        protected override void OnIsLoggedInChanged()
        {
            // The base handles its own login update first, then availability is re-announced.
            base.OnIsLoggedInChanged();
            OnPropertyChanged(nameof(IsShortCutBarAvailable));
        }

        private void ClientModeHandler_OnClientViewModeChanged(object sender, ItemEventArgs<ClientView> e)
        {
            OnPropertyChanged(nameof(IsShortCutBarAvailable));
        }
    }
}
