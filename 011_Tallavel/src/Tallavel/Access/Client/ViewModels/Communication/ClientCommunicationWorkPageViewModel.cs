/*
 * Communication work page for the client that builds its work items on demand through
 * CreateWorkPageBaseViewModel. The journal overview comes from the shared base implementation. The
 * favorites page comes from the client-specific factory, and any other item is rejected with an
 * exception.
 */
using System;

using Ninject.Extensions.Logging;

using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Communication
{
    public sealed class ClientCommunicationWorkPageViewModel : CommunicationWorkPageViewModel
    {
        // Fields.
        #region Fields.

        private readonly IAshtViewModelFactory ashtViewModelFactory_;

        #endregion

        // Constructors.
        #region Constructors.
        
        public ClientCommunicationWorkPageViewModel(
            ILogger logger,
            Dispatcher dispatcher,
            SharedData sharedData,
            IAshtViewModelFactory ashtViewModelFactory,
            IClientSharedViewModelFactory clientSharedViewModelFactory,
            IMessageManager messageManager) : base(logger, dispatcher, sharedData, clientSharedViewModelFactory, messageManager)
        {
            // Assigned before InitWorkItems, because CreateWorkPageBaseViewModel dereferences this
            // field and base-class setup may reach that override.
            ashtViewModelFactory_ = ashtViewModelFactory;
            InitWorkItems(CommunicationWorkPageItem.JournalOverview);
        }

	    #endregion

	    // Properties.
	    #region Properties.

	    /// <inheritdoc />
	    public override string DisplayName
	    {
		    // Display name is a fixed literal equal to the class name.
		    get { return "ClientCommunicationWorkPageViewModel"; }
	    }

	    #endregion

		// Methods.
		#region Methods.

		/// <inheritdoc />
		protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(CommunicationWorkPageItem requestedViewModel)
        {
            // Example: JournalOverview goes to the base, and FavoritesPageWorkItem goes to the
            // client factory. Any other enum value falls through to the throw.
            if (requestedViewModel == CommunicationWorkPageItem.JournalOverview)
                return base.CreateWorkPageBaseViewModel(requestedViewModel);
            
            if (requestedViewModel == CommunicationWorkPageItem.FavoritesPageWorkItem)
                return ashtViewModelFactory_.CreateClientFavoritesPageWorkItemViewModel();

            // The exception carries the rejected value, so unsupported items fail loudly instead
            // of producing a null page.
            throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
        }

        #endregion
    }
}
