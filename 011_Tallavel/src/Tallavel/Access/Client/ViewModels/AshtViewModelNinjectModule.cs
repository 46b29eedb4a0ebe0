/*
 * Registers the client's view models with Ninject so each can be resolved by its own concrete
 * type, and binds IAshtViewModelFactory as a generated factory. None of the ToSelf bindings sets a
 * scope, so Ninject's default transient scope applies and each resolution gives a new instance.
 * The other view models in this document obtain their children through that factory: the system
 * functions page asks it for its call rerouting item, and the widget asks it for its active call
 * area and service panel.
 */
using Ninject.Extensions.Factory;
using Tallavel.Access.Client.ViewModels.ActiveCallArea;
using Tallavel.Access.Client.ViewModels.Communication;
using Tallavel.Access.Client.ViewModels.MainPages;
using Tallavel.Access.Client.ViewModels.Settings;
using Tallavel.Access.Client.ViewModels.SystemFunctions;
using Tallavel.Access.Client.ViewModels.Video;
using Tallavel.Access.Client.ViewModels.Widget;
using Tallavel.Access.Client.ViewModels.Workbench;
using Ninject.Modules;

namespace Tallavel.Access.Client.ViewModels
{
    public class AshtViewModelNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ClientMainWindowViewModel>().ToSelf();
            Bind<ClientContentPageViewModel>().ToSelf();
            Bind<ClientStatusBarViewModel>().ToSelf();
            Bind<ClientAlarmBarViewModel>().ToSelf();
            Bind<ClientCallListViewModel>().ToSelf();
            Bind<ClientActiveCallAreaViewModel>().ToSelf();
            Bind<ClientServicePanelViewModel>().ToSelf();
            Bind<ClientShortCutBarViewModel>().ToSelf();
            Bind<ClientCommunicationWorkPageViewModel>().ToSelf();
            Bind<ClientFavoritesPageWorkItemViewModel>().ToSelf();
            Bind<ClientCallReroutingPageWorkItemViewModel>().ToSelf();
            Bind<SystemFunctionsWorkPageViewModel>().ToSelf();
            Bind<ClientVideoWorkPageViewModel>().ToSelf();
            Bind<ClientSettingsWorkPageViewModel>().ToSelf();
            Bind<ClientGeneralSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ClientCameraSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ClientCameraGeneralSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ClientRingToneSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ClientRingToneGeneralSettingsWorkItemPageViewModel>().ToSelf();
            Bind<ClientRingToneAssignmentSettingsWorkItemPageViewModel>().ToSelf();
            Bind<WidgetMainWindowViewModel>().ToSelf();
            Bind<ClientWidgetActiveCallAreaViewModel>().ToSelf();
            Bind<ClientWidgetViewModel>().ToSelf();

            // ToFactory turns the interface into a proxy whose methods resolve through the kernel.
            // The lambda supplies a new instance of the custom provider, which replaces the
            // standard one in deciding how each factory call is turned into a resolution.
            Bind<IAshtViewModelFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
