namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Enum with setting views
    /// </summary>
    public enum ChangedSetting
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        All = 0,

        /// <summary>
        /// Contact display.
        /// </summary>
        DisplayDirectDial = 1,

        /// <summary>
        /// On top.
        /// </summary>
        AlwaysOnTop = 2,

        /// <summary>
        /// Door open.
        /// </summary>
        HideOnDoorOpen = 3,

        /// <summary>
        /// Auto hide while and after call.
        /// </summary>
        AutoHide = 4,

        /// <summary>
        /// Hide from taskbar.
        /// </summary>
        HideFromTaskBar = 5,

        /// <summary>
        /// Minimize immediately.
        /// </summary>
        CloseImmediately = 6,

        /// <summary>
        /// Telephony mixer.
        /// </summary>
        TelephonyRenderVolume = 7,
    }
}
