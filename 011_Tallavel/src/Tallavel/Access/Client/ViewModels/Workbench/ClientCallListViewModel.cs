/*
 * A client call list that passes its dependencies to CallListViewModel unchanged. The PageOpening
 * override only calls the base, so opening behaves exactly as in the base class.
 */
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

namespace Tallavel.Access.Client.ViewModels.Workbench
{
    public class ClientCallListViewModel : CallListViewModel
    {
        /// <summary>
        /// Every argument goes to the base constructor in the same order; nothing is stored here.
        /// </summary>
        public ClientCallListViewModel(ILogger logger, AppCommons appCommons, Dispatcher dispatcher, IMessageManager messageManager, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
            : base(logger, appCommons, dispatcher, messageManager, sessionContainer, contextMenuFactory)
        {
        }

        public override void PageOpening()
        {
            base.PageOpening();
        }
    }
}
