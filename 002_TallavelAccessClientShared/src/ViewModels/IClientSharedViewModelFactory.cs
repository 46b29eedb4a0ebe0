/*
 * Declares the contract for creating the shared client view models, with one Create method per
 * page, work page, work item page and bar view model. Callers obtain each view model through this
 * interface rather than constructing it, so an implementation decides how each one is built and
 * wired. Three methods take input: a server IP address, a log-on page state and a camera list
 * filter.
 */
using System.Net;
using Tallavel.Access.ClientShared.Controller;
using MasterPageViewController = Tallavel.Access.ClientShared.Controller.MasterPageViewController;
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

namespace Tallavel.Access.ClientShared.ViewModels
{
  public interface IClientSharedViewModelFactory
  {
    /// <summary>
    /// The server address is the only network input the factory receives.
    /// </summary>
    SoftwareUpdatePageViewModel CreateSoftwareUpdatePageViewModel(IPAddress serverIpAddress);
    DisconnectingMainPageViewModel CreateDisconnectingMainPageViewModel();
    /// <summary>
    /// The page state type is reached through the MasterPageViewController alias declared above, so
    /// the log-on view model is created for one given state.
    /// </summary>
    LogOnPageViewModel CreateLogOnPageViewModel(MasterPageViewController.LogOnPageState pageState);
    ConnectionLossViewModel CreateConnectionLossViewModel();
    ShortcutBarViewModel CreateShortcutBarViewModel();
    StatusBarViewModel CreateStatusBarViewModel();
    AutomationWorkPageViewModel CreateAutomationWorkPageViewModel();
    AutomationWorkItemPageViewModel CreateAutomationWorkItemViewModel();
    ClientInfoWorkPageViewModel CreateClientInfoWorkPageViewModel();
    LicenseWorkItemPageViewModel CreateLicenseWorkItemPageViewModel();
    AboutWorkItemPageViewModel CreateAboutWorkItemPageViewModel();
    AwayWorkItemPageViewModel CreateAwayWorkItemPageViewModel();
    CallReroutingConfigurationViewModel CreateCallReroutingConfigurationPageWorkItemViewModel();
    AddressBookWorkPageViewModel CreateAddressBookWorkPageViewModel();
    AddressBookOverViewWorkItemPageViewModel CreateAddressBookOverViewWorkItemPageViewModel();
    AddressBookAddUpdateWorkItemPageViewModel CreateAddressBookAddUpdateWorkItemPageViewModel();
    JournalWorkPageViewModel CreateJournalWorkPageViewModel();
    CallDetailRecordWorkItemPageViewModel CreateCallDetailRecordWorkItemPageViewModel();
    VoiceMailRecordWorkItemPageViewModel CreateVoiceMailRecordWorkItemPageViewModel();
    ContactListPageWorkItemViewModel CreateContactListPageWorkItemViewModel();
    CommunicationSettingsWorkItemPageViewModel CreateCommunicationSettingsWorkItemPageViewModel();
    CameraSettingsObservationListWorkItemPageViewModel CreateCameraSettingsObservationListWorkItemPageViewModel();
    ImageMemoryPageWorkItemViewModel CreateImageMemoryPageWorkItemViewModel();
    CameraObservationPageWorkItemViewModel CreateCameraObservationPageWorkItemViewModel();
    /// <summary>
    /// This method returns the ILiveVideoViewModel interface rather than a concrete class. The
    /// interface then exposes the filter as CurrentCameraFilter. The filter type is written
    /// relative to the enclosing Tallavel.Access namespace.
    /// </summary>
    ILiveVideoViewModel CreateLiveVideoViewModel(DomainLogic.Handler.CameraHandler.CameraListFilter currentCameraFilter);
  }
}
