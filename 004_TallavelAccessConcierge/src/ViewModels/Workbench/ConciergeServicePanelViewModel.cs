/*
 * Concierge service panel view model that adds no members to ServicePanelViewModel and only hands
 * its injected dependencies to the base constructor.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.Concierge.ViewModels.Workbench
{
    public sealed class ConciergeServicePanelViewModel : ServicePanelViewModel
    {
        /// <summary>
        /// Ninject supplies these arguments when it resolves this type; they are passed on
        /// unchanged and in the same order to the base.
        /// </summary>
        public ConciergeServicePanelViewModel(ILogger logger,
                                              AppCommons appCommons,
                                              SharedData sharedData,
                                              SessionData sessionData,
                                              ISessionContainer sessionContainer,
                                              IMessageManager messageManager)
            : base(logger,
                   appCommons,
                   sharedData,
                   sessionData,
                   sessionContainer,
                   messageManager)
        { }
    }
}
