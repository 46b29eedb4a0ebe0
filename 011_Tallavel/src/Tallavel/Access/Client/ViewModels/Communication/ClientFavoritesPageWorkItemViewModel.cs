/*
 * Client variant of the favorites page work item that adds no behaviour of its own. Its single
 * constructor forwards the logger, dispatcher, app commons, session container, message manager and
 * context-menu factory unchanged to FavoritesPageWorkItemViewModel.
 */
using Ninject.Extensions.Logging;

using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Communication
{
    public class ClientFavoritesPageWorkItemViewModel : FavoritesPageWorkItemViewModel
	{
		// Constructors.
		#region Constructors.

        public ClientFavoritesPageWorkItemViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons, ISessionContainer sessionContainer, IMessageManager messageManager, IContextMenuFactory contextMenuFactory) : base(logger, dispatcher, appCommons, sessionContainer, messageManager, contextMenuFactory)
        {
        }

        #endregion
    }
}
