namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// Kind of a favourite item. The second names of a value are those the favourites pages, the
/// template selectors and the context menus use for the same kind.
/// </summary>
public enum FavoriteType
{
    None = 0,
    Undefined = None,

    /// <summary>
    /// A contact, to be called.
    /// </summary>
    VCard = 1,
    Call = VCard,
    VehicleCar = VCard,

    /// <summary>
    /// A do-not-disturb state point.
    /// </summary>
    AwayFunction = 2,
    Away = AwayFunction,
    AwayState = AwayFunction,
    VCardFunction = AwayFunction,

    /// <summary>
    /// A switchable IO state point.
    /// </summary>
    AutomationFunction = 3,
    Automation = AutomationFunction,
    VCardPriority = AutomationFunction,

    /// <summary>
    /// A door function (doormatic) state point.
    /// </summary>
    DoorFunctions = 4,
    DoorFunction = DoorFunctions,

    /// <summary>
    /// A call rerouting state point.
    /// </summary>
    CallRerouting = 5,
    CallReRouting = CallRerouting
}
