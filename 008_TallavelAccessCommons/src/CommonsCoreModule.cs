/*
 * Registers the view models and shared services of the commons layer with a Ninject kernel, then
 * publishes that kernel through KernelProvider so code without constructor injection can resolve
 * from it. Most classes are bound to themselves with no scope, so Ninject builds a new instance on
 * each request; only the application state handler and the communication helper are singletons.
 * ICommonViewModelFactory is bound with ToFactory, which makes Ninject generate its
 * implementation, with each factory method resolving its return type from this same kernel.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;

using Tallavel.Access.Commons.ActiveCallArea.ViewModels;
using Tallavel.Access.Commons.ActiveCameraArea.ViewModels;
using Tallavel.Access.Commons.Communication.ViewModels;
using Tallavel.Access.Commons.Favorites.ViewModels;
using Tallavel.Access.Commons.Journal.ViewModels;
using Tallavel.Access.Commons.ServicePanel.ViewModels;
using Tallavel.Access.Commons.Settings.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.SwitchingFunctions.ViewModels;
using Tallavel.Access.Commons.SystemFunctions.ViewModels;
using Tallavel.Access.Commons.TextMessageArea.ViewModels;
using Tallavel.Access.Commons.UpdatePage.ViewModels;
using Tallavel.Access.Commons.Video.ViewModels;
using Tallavel.Access.Commons.Other;

namespace Tallavel.Access.Commons
{
    /// <summary>
    /// Ninject calls Load when the module is loaded into a kernel, and KernelInstance is that
    /// kernel, so these bindings and KernelProvider share it. ServicePanelViewModel is the only
    /// binding with a deactivation hook: when Ninject deactivates an instance, it calls Reset on
    /// it.
    /// </summary>
    public class CommonsCoreModule : NinjectModule
    {
        /// <summary>
        /// Loads the module into the kernel.
        /// </summary>
        public override void Load()
        {
            // Create common view model factory
            Bind<ICommonViewModelFactory>()
                .ToFactory();

            // View model settings
            Bind<SettingsGeneralViewModel>()
                .ToSelf();

            // ToSelf with no scope uses Ninject's transient default: a view model requested twice,
            // directly or through the factory, yields two separate objects that share no state.
            Bind<SettingsRingtoneViewModel>()
                .ToSelf();

            Bind<SettingsVideoViewModel>()
                .ToSelf();

            Bind<SettingsTelephonyViewModel>()
                .ToSelf();

            // View model system functions
            Bind<SystemFunctionsRedirectionViewModel>()
                .ToSelf();

            // TallavelConnect
            Bind<LogOnPageViewModel>()
                .ToSelf();

            Bind<TallavelConnectStatusBarViewModel>()
                .ToSelf();

            Bind<TallavelConnectShortcutBarViewModel>()
                .ToSelf();

            // Journal
            Bind<JournalPageViewModel>()
                .ToSelf();

            // SystemFunctions
            Bind<SystemFunctionsPageViewModel>()
                .ToSelf();

            // Video
            Bind<VideoPageViewModel>()
                .ToSelf();

            // Update
            Bind<LicensingPageViewModel>()
                .ToSelf();

            Bind<AboutPageViewModel>()
                .ToSelf();

            // SwitchingFunctions
            Bind<SwitchingFunctionsPageViewModel>()
                .ToSelf();

            // EmptyPage
            Bind<EmptyPageViewModel>()
                .ToSelf();

            // Settings
            Bind<SettingsPageViewModel>()
                .ToSelf();

            Bind<SystemFunctionsDoormaticsViewModel>()
                .ToSelf();

            // ServicePanelViewModel
            Bind<ServicePanelViewModel>()
                .ToSelf()
                .OnDeactivation(x => x.Reset());

            Bind<TallavelConnectAlarmBarViewModel>()
                .ToSelf();

            Bind<TallavelConnectCallListViewModel>()
                .ToSelf();

            Bind<ActiveCallAreaViewModel>()
                .ToSelf();

            Bind<TextMessageAreaViewModel>()
                .ToSelf();

            Bind<ContactListViewModel>()
                .ToSelf();

            Bind<ActiveCameraAreaViewModel>()
                .ToSelf();

            Bind<FavoriteListViewModel>()
                .ToSelf();

            Bind<VideoLiveModeViewModel>()
                .ToSelf();

            Bind<VideoScanModeViewModel>()
                .ToSelf();

            Bind<SwitchingFunctionsWorkplaceViewModel>()
                .ToSelf(); ;

            Bind<JournalCallModeViewModel>()
                .ToSelf(); ;

            Bind<JournalTextModeViewModel>()
                .ToSelf(); ;

            Bind<JournalVoiceModeViewModel>()
                .ToSelf(); ;

            // One ApplicationStateHandler is created on first request, and every consumer of
            // IApplicationStateHandler receives that same instance.
            Bind<IApplicationStateHandler>()
                .To<ApplicationStateHandler>()
                .InSingletonScope();

            Bind<SystemFunctionsDoNotDisturbViewModel>()
                .ToSelf();

            // Also a singleton, so view models that take this helper all talk through one shared
            // object.
            Bind<ViewModelCommunicationHelper>()
                .ToSelf()
                .InSingletonScope();

            // Until this line runs, KernelProvider.Kernel is null and its Get methods cannot
            // resolve anything.
            KernelProvider.Kernel = KernelInstance;
        }
    }
}
