/*
 * Hosts the client info pages as a work page whose items are the enum values About and License. It
 * registers About through the base InitWorkItems and builds each item's view model on request
 * through the shared view model factory. Opening the page forwards the call to the current item.
 */
using Ninject;
using Ninject.Extensions.Logging;
using System;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.ClientInfo
{
    public class ClientInfoWorkPageViewModel : WorkPageBaseViewModel<ClientInfoWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public ClientInfoWorkPageViewModel(
            [Named("Ninject.Extensions.Logging.ILogger")] ILogger logger,
            [Named("Dispatcher pointing to MainWindow")] Dispatcher dispatcher,
            IClientSharedViewModelFactory clientSharedViewModelFactory)
            : base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;
            InitWorkItems(ClientInfoWorkPageItem.About);
        }

        public override string DisplayName => nameof(ClientInfoWorkPageViewModel);

        public override void PageOpening()
        {
            base.PageOpening();

            // Runs after the base opening logic; when no work item is current yet, nothing is
            // forwarded.
            CurrentWorkItem?.PageOpening();
        }

        /// <summary>
        /// Maps each enum value to a new view model from the factory; any value other than About or
        /// License throws ArgumentOutOfRangeException.
        /// </summary>
        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(ClientInfoWorkPageItem requestedViewModel)
        {
            WorkItemPageBaseViewModel viewModel;
            switch (requestedViewModel)
            {
                case ClientInfoWorkPageItem.About:
                    viewModel = clientSharedViewModelFactory_.CreateAboutWorkItemPageViewModel();
                    break;
                case ClientInfoWorkPageItem.License:
                    viewModel = clientSharedViewModelFactory_.CreateLicenseWorkItemPageViewModel();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }

            return viewModel;
        }
    }
}
