/*
 * Declares one parameterless creation method for each concierge view model, 21 in all, grouped by
 * UI area: direct dial, main window, workbench, main pages, system functions, video,
 * communication, active call area, active camera area and settings. Callers get ready-built view
 * models without supplying constructor dependencies; ConciergeActiveCallAreaViewModel, for
 * example, needs eight arguments, none of which appear here. The grouping comments only order the
 * declarations and have no effect on behaviour.
 */
using Tallavel.Access.Concierge.ViewModels.ActiveCallArea;
using Tallavel.Access.Concierge.ViewModels.ActiveCameraArea;
using Tallavel.Access.Concierge.ViewModels.DirectDial;
using Tallavel.Access.Concierge.ViewModels.Workbench;
using Tallavel.Access.Concierge.ViewModels.Communication;
using Tallavel.Access.Concierge.ViewModels.MainPages;
using Tallavel.Access.Concierge.ViewModels.SystemFunctions;
using Tallavel.Access.Concierge.ViewModels.Video;
using Tallavel.Access.Concierge.ViewModels.Settings;
using Tallavel.Access.ClientShared.ComponentModel;

namespace Tallavel.Access.Concierge.ViewModels
{
    public interface IAscViewModelFactory
    {
        /// <summary>
        /// Direct dial is declared outside the grouped sections.
        /// </summary>
        DirectDialViewModel CreateDirectDialViewModel();

        // Main
        ConciergeMainWindowViewModel CreateConciergeMainWindowViewModel();

        // Workbench
        ConciergeAlarmBarViewModel CreateConciergeAlarmBarViewModel();
        ConciergeCallListViewModel CreateConciergeCallListViewModel();
        ConciergeServicePanelViewModel CreateConciergeServicePanelViewModel();

        // MainPages
        ConciergeContentPageViewModel CreateConciergeContentPageView();

        // SystemFunctions
        SystemFunctionsWorkPageViewModel CreateSystemFunctionsWorkPageViewModel();
        CallReroutingPageWorkItemViewModel CreateCallReroutingPageWorkItemViewModel();
        DoorFunctionsPageWorkItemViewModel CreateDoorFunctionsPageWorkItemViewModel();

        // Video
        VideoWorkPageViewModel CreateVideoWorkPageViewModel();
        CameraScanPageWorkItemViewModel CreateCameraScanPageWorkItemViewModel();

        // Communication
        ConciergeCommunicationWorkPageViewModel CreateConciergeCommunicationWorkPageViewModel();
        ConciergeFavoritesPageWorkItemViewModel CreateConciergeFavoritesPageWorkItemViewModel();
        ConciergeContactListPageWorkItemViewModel CreateConciergeContactListPageWorkItemViewModel();

        // ActiveCallArea
        ConciergeActiveCallAreaViewModel CreateConciergeActiveCallAreaViewModel();

        // ActiveCameraArea
        ActiveCameraAreaViewModel CreateActiveCameraAreaViewModel();

        // Settings
        ConciergeSettingsWorkPageViewModel CreateConciergeSettingsWorkPageViewModel();
        ConciergeCameraSettingsWorkItemPageViewModel CreateConciergeCameraSettingsWorkItemPageViewModel();
        /// <summary>
        /// Both the type and method names end in "ModelModel"; callers must use them exactly as
        /// spelled.
        /// </summary>
        ConciergeCameraSettingsScanListWorkItemPageViewModelModel CreateConciergeCameraSettingsScanListWorkItemPageViewModelModel();
        ConciergeRingToneSettingsWorkItemPageViewModel CreateConciergeRingToneSettingsWorkItemPageViewModel();
        ConciergeGeneralSettingsWorkItemPageViewModel CreateConciergeGeneralSettingsWorkItemPageViewModel();
    }
}
