/*
 * Registers the concierge client's view models with Ninject, each bound to itself so the kernel
 * builds it through constructor injection and, under Ninject's default transient scope, a new
 * instance per request. The last binding has Ninject generate the IAscViewModelFactory
 * implementation, through which code such as ConciergeMainWindowViewModel asks for these view
 * models.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.Concierge.ViewModels.ActiveCallArea;
using Tallavel.Access.Concierge.ViewModels.ActiveCameraArea;
using Tallavel.Access.Concierge.ViewModels.Communication;
using Tallavel.Access.Concierge.ViewModels.MainPages;
using Tallavel.Access.Concierge.ViewModels.Settings;
using Tallavel.Access.Concierge.ViewModels.SystemFunctions;
using Tallavel.Access.Concierge.ViewModels.Video;
using Tallavel.Access.Concierge.ViewModels.Workbench;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.Concierge.ViewModels
{
    public class AscViewModelNinjectModule :
        NinjectModule
    {
        public override void Load()
        {
            // DirectDialViewModel carries its sub-namespace qualifier because none of the using
            // directives here imports that namespace.
            Bind<DirectDial.DirectDialViewModel>().ToSelf();

            // View model
            Bind<ConciergeMainWindowViewModel>().ToSelf();

            // Main pages
            Bind<ConciergeContentPageViewModel>().ToSelf();

            // -- Workbench
            Bind<ConciergeAlarmBarViewModel>().ToSelf();
            Bind<ConciergeCallListViewModel>().ToSelf();
            Bind<ConciergeServicePanelViewModel>().ToSelf();

            // -- System functions
            Bind<SystemFunctionsWorkPageViewModel>().ToSelf();
            Bind<CallReroutingPageWorkItemViewModel>().ToSelf();
            Bind<DoorFunctionsPageWorkItemViewModel>().ToSelf();

            // -- Video
            Bind<VideoWorkPageViewModel>().ToSelf();
            Bind<CameraScanPageWorkItemViewModel>().ToSelf();

            // -- Communication
            Bind<ConciergeCommunicationWorkPageViewModel>().ToSelf();
            Bind<ConciergeFavoritesPageWorkItemViewModel>().ToSelf();
            Bind<ConciergeContactListPageWorkItemViewModel>().ToSelf();

            // -- Active call area
            Bind<ConciergeActiveCallAreaViewModel>().ToSelf();

            // -- Active camera area
            Bind<ActiveCameraAreaViewModel>().ToSelf();

            // -- Settings
            Bind<ConciergeSettingsWorkPageViewModel>().ToSelf();
            Bind<ConciergeCameraSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ConciergeCameraSettingsScanListWorkItemPageViewModelModel>().ToSelf();
            Bind<ConciergeRingToneSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ConciergeGeneralSettingsWorkItemPageViewModel>().ToSelf();

            // Factory
            Bind<IAscViewModelFactory>()
            .ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
