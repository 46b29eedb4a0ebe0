/*
 * Hosts the video work page and creates the page view model for each VideoWorkPageItem on request,
 * with Observation passed to InitWorkItems at construction. The Scan page comes from the Asc
 * factory, while the Observation and ImageMemory pages come from the shared client factory.
 */
namespace Tallavel.Access.Concierge.ViewModels.Video
{
  using System.Windows.Threading;
  using Tallavel.Access.ClientShared.ViewModels;
  using Ninject.Extensions.Logging;
  using System;

  public sealed class VideoWorkPageViewModel : WorkPageBaseViewModel<VideoWorkPageItem>
  {
    private readonly IAscViewModelFactory ascViewModelFactory_;
    private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

    public VideoWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IAscViewModelFactory ascViewModelFactory,
                                      IClientSharedViewModelFactory clientSharedViewModelFactory)
      : base(logger, dispatcher)
    {
      ascViewModelFactory_ = ascViewModelFactory;
      clientSharedViewModelFactory_ = clientSharedViewModelFactory;
      InitWorkItems(VideoWorkPageItem.Observation);
    }

    public override string DisplayName => nameof(VideoWorkPageViewModel);

    protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(VideoWorkPageItem requestedViewModel)
    {
      switch (requestedViewModel)
      {
        case VideoWorkPageItem.Observation:
          return clientSharedViewModelFactory_.CreateCameraObservationPageWorkItemViewModel();
        case VideoWorkPageItem.Scan:
          return ascViewModelFactory_.CreateCameraScanPageWorkItemViewModel();
        case VideoWorkPageItem.ImageMemory:
          return clientSharedViewModelFactory_.CreateImageMemoryPageWorkItemViewModel();
        default:
          // Any other value, including a number cast to the enum that matches no member, throws
          // instead of returning null.
          throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
      }
    }
  }
}
