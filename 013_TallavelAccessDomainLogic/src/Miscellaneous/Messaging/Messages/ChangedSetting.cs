namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// The setting a SettingsChangedMessage reports as changed.
/// </summary>
public enum ChangedSetting
{
    AlwaysOnTop,
    AutoHide,
    CloseImmediately,
    DisplayFavorites,
    DisplayDirectDial,
    DirectDialVisibility = DisplayDirectDial,
    HideHomeObservationPage,
    ClientCloseToTray,
    HideFromTaskBar,
    WidgetSize,
    AwayAndRerouteStatus
}
