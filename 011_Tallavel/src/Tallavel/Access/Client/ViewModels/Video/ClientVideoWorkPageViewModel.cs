/*
 * A video work page whose items both come from the shared view model factory. Observation is the
 * item registered at construction, and the base class requests items through
 * CreateWorkPageBaseViewModel.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.Client.ViewModels.Video
{
    public class ClientVideoWorkPageViewModel : WorkPageBaseViewModel<VideoWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public ClientVideoWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IClientSharedViewModelFactory clientSharedViewModelFactory ) : base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;
            // Only Observation is passed in; ImageMemory is created just when it is requested.
            InitWorkItems(VideoWorkPageItem.Observation);
        }

        public override string DisplayName => nameof (ClientVideoWorkPageViewModel);

        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(VideoWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case VideoWorkPageItem.Observation:
                    return clientSharedViewModelFactory_.CreateCameraObservationPageWorkItemViewModel();
                case VideoWorkPageItem.ImageMemory:
                    return clientSharedViewModelFactory_.CreateImageMemoryPageWorkItemViewModel();
                default:
                    // Values with no case throw, so a new enum member must also get a case here.
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }
    }
}
