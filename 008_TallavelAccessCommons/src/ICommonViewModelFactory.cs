namespace Tallavel.Access.Commons
{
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

    /// <summary>
    /// Interface for the Tallavel Access Commons factory.
    /// </summary>
    public interface ICommonViewModelFactory
    {
        /// <summary>
        /// Creates the LogOnPageViewModel.
        /// </summary>
        /// <returns>LogOnPageViewModel.</returns>
        LogOnPageViewModel CreateLogOnPageViewModel();

        /// <summary>
        /// Creates the TallavelConnectStatusBarViewModel.
        /// </summary>
        /// <returns>TallavelConnectStatusBarViewModel.</returns>
        TallavelConnectStatusBarViewModel CreateTallavelConnectStatusBarViewModel();

        /// <summary>
        /// Creates the TallavelConnectShortcutBarViewModel.
        /// </summary>
        /// <returns>TallavelConnectShortcutBarViewModel.</returns>
        TallavelConnectShortcutBarViewModel CreateTallavelConnectShortcutBarViewModel();

        /// <summary>
        /// Creates the AboutPageViewModel.
        /// </summary>
        /// <returns>AboutPageViewModel.</returns>
        AboutPageViewModel CreateAboutPageViewModel();

        /// <summary>
        /// Creates the JournalPageViewModel.
        /// </summary>
        /// <returns>JournalPageViewModel.</returns>
        JournalPageViewModel CreateJournalPageViewModel();

        /// <summary>
        /// Creates the SwitchingFunctionsPageViewModel.
        /// </summary>
        /// <returns>SwitchingFunctionsPageViewModel.</returns>
        SwitchingFunctionsPageViewModel CreateSwitchingFunctionsPageViewModel();

        /// <summary>
        /// Creates the VideoPageViewModel.
        /// </summary>
        /// <param name="isAsht">Indicating, if it is ASHT version.</param>
        /// <returns>VideoPageViewModel.</returns>
        VideoPageViewModel CreateVideoPageViewModel(bool isAsht);

        /// <summary>
        /// Creates the SettingsPageViewModel.
        /// </summary>
        /// <returns>SettingsPageViewModel.</returns>
        SettingsPageViewModel CreateSettingsPageViewModel();

        /// <summary>
        /// Creates the LicensingPageViewModel.
        /// </summary>
        /// <returns>LicensingPageViewModel.</returns>
        LicensingPageViewModel CreateLicensingPageViewModel();

        /// <summary>
        /// Creates the EmptyPageViewModel.
        /// </summary>
        /// <returns>EmptyPageViewModel.</returns>
        EmptyPageViewModel CreateEmptyPageViewModel();

        /// <summary>
        /// Creates the SystemFunctionsRedirectionViewModel.
        /// </summary>
        /// <returns>SystemFunctionsRedirectionViewModel.</returns>
        SystemFunctionsRedirectionViewModel CreateSystemFunctionsRedirectionViewModel();

        /// <summary>
        /// Creates the SystemFunctionsDoormaticsViewModel.
        /// </summary>
        /// <returns>SystemFunctionsDoormaticsViewModel.</returns>
        SystemFunctionsDoormaticsViewModel CreateSystemFunctionsDoormaticsViewModel();

        /// <summary>
        /// Creates the ServicePanelViewModel.
        /// </summary>
        /// <returns>ServicePanelViewModel.</returns>
        ServicePanelViewModel CreateServicePanelViewModel();

        /// <summary>
        /// Creates the TallavelConnectAlarmBarViewModel.
        /// </summary>
        /// <returns>TallavelConnectAlarmBarViewModel.</returns>
        TallavelConnectAlarmBarViewModel CreateTallavelConnectAlarmBarViewModel();

        /// <summary>
        /// Creates the TallavelConnectCallListViewModel.
        /// </summary>
        /// <returns>TallavelConnectCallListViewModel.</returns>
        TallavelConnectCallListViewModel CreateTallavelConnectCallListViewModel();

        /// <summary>
        /// Creates the ActiveCallAreaViewModel.
        /// </summary>
        /// <returns>ActiveCallAreaViewModel.</returns>
        ActiveCallAreaViewModel CreateActiveCallAreaViewModel();

        /// <summary>
        /// Creates the TextMessageAreaViewModel.
        /// </summary>
        /// <returns>TextMessageAreaViewModel.</returns>
        TextMessageAreaViewModel CreateTextMessageAreaViewModel();

        /// <summary>
        /// Creates the ContactListViewModel.
        /// </summary>
        /// <returns>ContactListViewModel.</returns>
        ContactListViewModel CreateContactListViewModel();

        /// <summary>
        /// Creates the ActiveCameraAreaViewModel.
        /// </summary>
        /// <returns>ActiveCameraAreaViewModel.</returns>
        ActiveCameraAreaViewModel CreateActiveCameraAreaViewModel();

        /// <summary>
        /// Creates the FavoriteListViewModel.
        /// </summary>
        /// <returns>FavoriteListViewModel.</returns>
        FavoriteListViewModel CreateFavoriteListViewModel();

        /// <summary>
        /// Creates the SwitchingFunctionsWorkplaceViewModel.
        /// </summary>
        /// <returns>SwitchingFunctionsWorkplaceViewModel.</returns>
        SwitchingFunctionsWorkplaceViewModel CreateSwitchingFunctionsWorkplaceViewModel();

        /// <summary>
        /// Creates the SettingsGeneralViewModel.
        /// </summary>
        /// <returns>SettingsGeneralViewModel.</returns>
        SettingsGeneralViewModel CreateSettingsGeneralViewModel();

        /// <summary>
        /// Creates the SettingsRingtoneViewModel.
        /// </summary>
        /// <returns>SettingsRingtoneViewModel.</returns>
        SettingsRingtoneViewModel CreateSettingsRingtoneViewModel();

        /// <summary>
        /// Creates the SettingsVideoViewModel.
        /// </summary>
        /// <returns>SettingsVideoViewModel.</returns>
        SettingsVideoViewModel CreateSettingsVideoViewModel();

        /// <summary>
        /// Creates the SettingsTelephonyViewModel.
        /// </summary>
        /// <returns>SettingsTelephonyViewModel.</returns>
        SettingsTelephonyViewModel CreateSettingsTelephonyViewModel();

        /// <summary>
        /// Creates the JournalCallModeViewModel.
        /// </summary>
        /// <returns>JournalCallModeViewModel.</returns>
        JournalCallModeViewModel CreateJournalCallModeViewModel();

        /// <summary>
        /// Creates the JournalTextModeViewModel.
        /// </summary>
        /// <returns>JournalTextModeViewModel.</returns>
        JournalTextModeViewModel CreateJournalTextModeViewModel();

        /// <summary>
        /// Creates the JournalVoiceModeViewModel.
        /// </summary>
        /// <returns>JournalVoiceModeViewModel.</returns>
        JournalVoiceModeViewModel CreateJournalVoiceModeViewModel();

        /// <summary>
        /// Creates the VideoLiveModeViewModel.
        /// </summary>
        /// <param name="videoDisplayMode">Video display mode.</param>
        /// <returns>VideoLiveModeViewModel.</returns>
        VideoLiveModeViewModel CreateVideoLiveModeViewModel(VideoDisplayMode videoDisplayMode);

        /// <summary>
        /// Creates the VideoScanModeViewModel.
        /// </summary>
        /// <returns>VideoScanModeViewModel.</returns>
        VideoScanModeViewModel CreateVideoScanModeViewModel();

        /// <summary>
        /// Creates the VideoPicturesAndVideosViewModel.
        /// </summary>
        /// <returns>VideoPicturesAndVideosViewModel.</returns>
        VideoPicturesAndVideosViewModel CreateVideoPicturesAndVideosViewModel();

        /// <summary>
        /// Creates the SystemFunctionsDoNotDisturbViewModel.
        /// </summary>
        /// <returns>SystemFunctionsDoNotDisturbViewModel.</returns>
        SystemFunctionsDoNotDisturbViewModel CreateSystemFunctionsDoNotDisturbViewModel();
    }
}
