/*
 * A client service panel that adds no members to ServicePanelViewModel. The constructor passes all
 * six dependencies to the base unchanged. The widget page gets it from the client factory, which
 * resolves it by its own type.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

namespace Tallavel.Access.Client.ViewModels.Workbench
{
    public class ClientServicePanelViewModel : ServicePanelViewModel
    {
        public ClientServicePanelViewModel(ILogger logger, AppCommons appCommons, SharedData sharedData, SessionData sessionData, ISessionContainer sessionContainer, IMessageManager messageManager)
            : base(logger, appCommons, sharedData, sessionData, sessionContainer, messageManager)
        {
        }
    }
}
