/*
 * Prepares the call rerouting configuration page each time it opens. It looks up the rerouting
 * entry that matches the session's current rerouting address, collects the vCards that are not of
 * class type, and hands both to the shared configuration view model. The handlers come from the
 * session container once, in the constructor. Page closing is passed straight on to the
 * configuration view model.
 */
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.SystemFunctions;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Client.ViewModels.SystemFunctions
{
    public class ClientCallReroutingPageWorkItemViewModel : WorkItemPageBaseViewModel
    {
        private readonly ICallReroutingHandler callReroutingHandler_;
        private readonly IVCardHandler vCardHandler_;
        private readonly SessionData sessionData_;

        public ClientCallReroutingPageWorkItemViewModel( ILogger logger,
                                                         Dispatcher dispatcher,
                                                         SessionData sessionData,
                                                         CallReroutingConfigurationViewModel configurationViewModel,
                                                         ISessionContainer sessionContainer)
            : base(logger, dispatcher)
        {
            sessionData_ = sessionData;
            ConfigurationViewModel = configurationViewModel;

            // Both handlers are fetched once here and reused on every opening, so PageOpening
            // never goes back to the session container.
            callReroutingHandler_ = sessionContainer.GetCallReroutingHandler();
            vCardHandler_ = sessionContainer.GetVCardHandler();
        }

        public override string DisplayName => nameof (ClientCallReroutingPageWorkItemViewModel);
        public CallReroutingConfigurationViewModel ConfigurationViewModel { get; }

        public override void PageOpening()
        {
            CallReroutingViewModel currentCallReroutingViewModel = null;

            // With no address set, null is passed on as the current entry. A set address that
            // matches no Key also yields null through FirstOrDefault.
            if ( !string.IsNullOrEmpty(sessionData_.CallReroutingAddress) )
            {
                currentCallReroutingViewModel = callReroutingHandler_.CallReroutingViewModelItemList.FirstOrDefault(x => x.Key == sessionData_.CallReroutingAddress);
            }

            // ToList takes a snapshot at opening time. vCards added while the page is open are not
            // in the passed list until the next opening.
            var vCardViewModels = vCardHandler_.VCards.Where(x => x.EntityType != VCardViewModelType.Class).ToList();

            ConfigurationViewModel.PageOpening( vCardViewModels, currentCallReroutingViewModel );
        }

        public override void PageClosing(bool isShutDown = false)
        {
            ConfigurationViewModel.PageClosing(isShutDown);
        }
    }
}
