namespace Tallavel.Access.BusinessLogic.StatePointHandling
{
    /// <summary>
    /// Explicit values; Default is 0, so unset fields read as Default.
    /// </summary>
    public enum StatePointType
    {
        Default = 0,

        Bool = 1,

        Door = 2,

        Light = 3,

        // Names the view models use: door openers and door lights, and the switch kinds that are all
        // boolean state points here.
        DoorOpener = Door,
        Position = Door,
        DoorLight = Light,
        RawValue = Light,
        InOut = Bool,
        InOutPushButton = Bool,
        SwitchTimed = Bool,
        SwitchStateless = Bool,
    }
}
