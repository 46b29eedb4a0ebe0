/*
 * Declares one creation method, with no parameters, for each client view model. The methods are
 * grouped by area: main window and content page, the bars and call areas inside the window,
 * communication, system functions, video, settings pages, and the widget window. A single
 * reference to this interface is enough to create every view model listed here.
 */
using Tallavel.Access.Client.ViewModels.ActiveCallArea;
using Tallavel.Access.Client.ViewModels.Communication;
using Tallavel.Access.Client.ViewModels.MainPages;
using Tallavel.Access.Client.ViewModels.Settings;
using Tallavel.Access.Client.ViewModels.SystemFunctions;
using Tallavel.Access.Client.ViewModels.Video;
using Tallavel.Access.Client.ViewModels.Widget;
using Tallavel.Access.Client.ViewModels.Workbench;

namespace Tallavel.Access.Client.ViewModels
{
    public interface IAshtViewModelFactory
    {
        ClientMainWindowViewModel CreateClientMainWindowViewModel();
        ClientContentPageViewModel CreateClientContentPageViewModel();

        /// <summary>
        /// Parts of the main window: alarm bar, call list, active call area, service panel, status
        /// bar and shortcut bar.
        /// </summary>
        ClientAlarmBarViewModel CreateClientAlarmBarViewModel();
        ClientCallListViewModel CreateClientCallListViewModel();
        ClientActiveCallAreaViewModel CreateClientActiveCallAreaViewModel();
        ClientServicePanelViewModel CreateClientServicePanelViewModel();
        ClientStatusBarViewModel CreateClientStatusBarViewModel();
        ClientShortCutBarViewModel CreateClientShortCutBarViewModel();

        ClientCommunicationWorkPageViewModel CreateClientCommunicationWorkPageViewModel();
        ClientFavoritesPageWorkItemViewModel CreateClientFavoritesPageWorkItemViewModel();

        /// <summary>
        /// The call rerouting item page is grouped with the system functions page, matching the
        /// CallRerouting item of SystemFunctionsWorkPageItem.
        /// </summary>
        ClientCallReroutingPageWorkItemViewModel CreateCallReroutingPageWorkItemViewModel();
        SystemFunctionsWorkPageViewModel CreateSystemFunctionsWorkPageViewModel();

        ClientVideoWorkPageViewModel CreateClientVideoWorkPageViewModel();

        /// <summary>
        /// The settings page comes first, followed by its camera and ring tone item pages. Ring
        /// tone has a general page and an assignment page, matching
        /// ClientRingToneSettingsWorkPageItem.
        /// </summary>
        ClientSettingsWorkPageViewModel CreateClientSettingsWorkPageViewModel();
        ClientGeneralSettingsWorkItemPageViewModel CreateClientGeneralSettingsWorkItemPageViewModel();
        ClientCameraSettingsWorkItemPageViewModel CreateClientCameraSettingsWorkItemPageViewModel();
        ClientCameraGeneralSettingsWorkItemPageViewModel CreateClientCameraGeneralSettingsWorkItemPageViewModel();
        ClientRingToneSettingsWorkItemPageViewModel CreateClientRingToneSettingsWorkItemPageViewModel();
        ClientRingToneGeneralSettingsWorkItemPageViewModel CreateClientRingToneGeneralSettingsWorkItemPageViewModel();
        ClientRingToneAssignmentSettingsWorkItemPageViewModel CreateClientRingToneAssignmentSettingsWorkItemPageViewModel();

        /// <summary>
        /// The widget window, its active call area and its widget content, which are the
        /// counterpart of the full main window above.
        /// </summary>
        WidgetMainWindowViewModel CreateWidgetMainWindowViewModel();
        ClientWidgetActiveCallAreaViewModel CreateClientWidgetActiveCallAreaViewModel();
        ClientWidgetViewModel CreateClientWidgetViewModel();
    }
}
