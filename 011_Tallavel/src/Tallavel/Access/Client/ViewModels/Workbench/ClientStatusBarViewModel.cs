/*
 * A status bar that follows the client mode. It switches the mode to Extended when the settings
 * page is shown and back to Normal before log-off. It exposes IsExtended and a width of 400 in
 * Extended mode or 173 otherwise, and both are re-raised whenever its mode handler reports a mode
 * change.
 */
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Basics;

namespace Tallavel.Access.Client.ViewModels.Workbench
{
    public class ClientStatusBarViewModel : StatusBarViewModel
    {
        private readonly IClientModeHandler clientModeHandler_;

        public ClientStatusBarViewModel(ILogger logger, Dispatcher dispatcher, SessionData sessionData, IWorkPageViewController workPageViewController, ISessionContainer sessionContainer, IMessageManager messageManager, IClientHandlerFactory clientHandlerFactory)
            : base(logger, dispatcher, sessionData, workPageViewController, sessionContainer, messageManager)
        {
            // Each status bar creates its own handler through the factory and listens for its mode
            // changes.
            clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
            clientModeHandler_.ClientModeChanged += ClientModeHandler__ClientModeChanged;
        }

        public bool IsExtended => clientModeHandler_.CurrentClientMode == ClientMode.Extended;

        /// <summary>
        /// Any mode other than Extended, not only Normal, yields 173.
        /// </summary>
        public int StatusWidth => clientModeHandler_.CurrentClientMode != ClientMode.Extended ? 173 : 400;

        protected override void CallBeforeLogOff()
        {
            // Only Extended is reset; any other mode stays as it is before log-off.
            if (clientModeHandler_.CurrentClientMode == ClientMode.Extended)
            {
                clientModeHandler_.CurrentClientMode = ClientMode.Normal;
            }
        }

        protected override void OnShowSettingsPageCommandExecute()
        {
            // The base command runs before the mode switch, so the settings page is requested
            // first and the mode change and its notifications follow.
            base.OnShowSettingsPageCommandExecute();
            clientModeHandler_.CurrentClientMode = ClientMode.Extended;
        }

        private void ClientModeHandler__ClientModeChanged(object sender, ItemEventArgs<ClientMode> e)
        {
            OnPropertyChanged(nameof(IsExtended));
            OnPropertyChanged(nameof(StatusWidth));
        }
    }
}
