namespace Tallavel.Access.DomainLogic.Handler.AutomationHandler
{
    /// <summary>
    /// Kind of an automation state point. The handler tells doors ("/door[n]") and lights
    /// ("/light[n]") from plain switches by the address; Impuls marks a push-button contact. The
    /// other names are those the views, template selectors and context menus use.
    /// </summary>
    public enum AutomationType
    {
        Bool = 0,
        Switch = Bool,
        ToggleButton = Bool,

        Impuls = 1,
        Contact = Impuls,
        ToggleSwitch = Impuls,

        Door = 2,
        DoorOpener = Door,
        DoorRelease = Door,

        Light = 3,
        DoorLight = Light,
        DoorLightSwitch = Light
    }
}
