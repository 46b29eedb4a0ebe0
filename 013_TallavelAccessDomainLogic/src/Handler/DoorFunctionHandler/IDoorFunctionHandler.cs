using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Basics;

namespace Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;

/// <summary>
/// The door function (doormatic) state points the user may switch, and their favourite flags.
/// </summary>
public interface IDoorFunctionHandler
{
    /// <summary>
    /// Raised with the request id when the server answered a switch request.
    /// </summary>
    event ItemEventHandler<Guid> DoorFunctionSwitched;

    ObservableCollection<DoorFunctionViewModel> DoorFunctionList { get; }

    Result RetrieveDoorFunctionList();

    Result<Guid> SwitchDoorFunction(DoorFunctionViewModel item, bool targetState);

    Result AddToFavorites(DoorFunctionViewModel item);

    Result RemoveFromFavorites(DoorFunctionViewModel item);
}
