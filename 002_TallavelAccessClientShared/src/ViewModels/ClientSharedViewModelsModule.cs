/*
 * Binds the shared client view models in Ninject: a generated factory for
 * IClientSharedViewModelFactory, self-bindings for the main pages, work pages, work items,
 * workbench bars, settings and video pages, and ILiveVideoViewModel to its base class.
 */
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.ClientShared.ViewModels.AddressBook;
using Tallavel.Access.ClientShared.ViewModels.Automation;
using Tallavel.Access.ClientShared.ViewModels.ClientInfo;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.ClientShared.ViewModels.SystemFunctions;
using Tallavel.Access.ClientShared.ViewModels.Video;
using Tallavel.Access.ClientShared.ViewModels.Workbench;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     Class ClientSharedViewModelsModule.
/// </summary>
internal class ClientSharedViewModelsModule : NinjectModule
{
    #region Public Methods and Operators

    /// <summary>
    ///     Loads the module into the kernel.
    /// </summary>
    public override void Load()
    {
        // ToFactory makes Ninject generate the factory implementation. The instance provider given
        // here decides how factory method arguments, such as the log-on page state or the server
        // address, are handed to the view model being created.
        Bind<IClientSharedViewModelFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());

        // Self-bindings use Ninject's default transient scope, so each factory call creates a new
        // instance, and a page that is shown again is rebuilt.
        Bind<DisconnectingMainPageViewModel>().ToSelf();
        Bind<LogOnPageViewModel>().ToSelf();
        Bind<ConnectionLossViewModel>().ToSelf();
        Bind<SoftwareUpdatePageViewModel>().ToSelf();

        // MainPage -> Address Book
        Bind<AddressBookWorkPageViewModel>().ToSelf();
        // The overview and the add or update page of the address book are bound separately, so
        // each request gets its own view model.
        Bind<AddressBookOverViewWorkItemPageViewModel>().ToSelf();
        Bind<AddressBookAddUpdateWorkItemPageViewModel>().ToSelf();

        // MainPage -> Automation
        Bind<AutomationWorkPageViewModel>().ToSelf();
        Bind<AutomationWorkItemPageViewModel>().ToSelf();

        // MainPage -> Client Info
        Bind<ClientInfoWorkPageViewModel>().ToSelf();
        Bind<LicenseWorkItemPageViewModel>().ToSelf();
        Bind<AboutWorkItemPageViewModel>().ToSelf();

        // MainPage -> System Functions
        Bind<AwayWorkItemPageViewModel>().ToSelf();
        // This binding lets the call rerouting configuration be created through the kernel like
        // the work item pages.
        Bind<CallReroutingConfigurationViewModel>().ToSelf();

        // MainPage -> Journal
        Bind<JournalWorkPageViewModel>().ToSelf();
        Bind<CallDetailRecordWorkItemPageViewModel>().ToSelf();
        Bind<VoiceMailRecordWorkItemPageViewModel>().ToSelf();

        // MainPage -> Communication
        Bind<ContactListPageWorkItemViewModel>().ToSelf();

        // MainPage -> Workbench
        Bind<ShortcutBarViewModel>().ToSelf();
        // The status bar and the shortcut bar bound here are the types that ApplicationViewModel
        // exposes and updates on each master page change.
        Bind<StatusBarViewModel>().ToSelf();
        Bind<AlarmBarViewModel>().ToSelf();
        Bind<ServicePanelViewModel>().ToSelf();
        Bind<CallListViewModel>().ToSelf();

        // MainPage -> Settings
        Bind<CommunicationSettingsWorkItemPageViewModel>().ToSelf();
        Bind<CameraSettingsObservationListWorkItemPageViewModel>().ToSelf();

        // MainPage -> Video
        Bind<ImageMemoryPageWorkItemViewModel>().ToSelf();
        Bind<CameraObservationPageWorkItemViewModel>().ToSelf();

        // Requests for the interface receive the base class itself, the only implementation bound
        // for ILiveVideoViewModel in this module.
        Bind<ILiveVideoViewModel>().To<LiveVideoBaseViewModel>();
    }
    #endregion
}
