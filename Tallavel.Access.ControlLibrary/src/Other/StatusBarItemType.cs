namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>What an entry of the status bar (or of its help menu) does when selected.</summary>
    public enum StatusBarItemType
    {
        AwayFunctionSwitch,
        RedirectionSwitch,
        DndState,
        RedirState,
        LogOff,
        Logout,
        Help,
        About,
        Licensing,
        ClientInfo
    }
}
