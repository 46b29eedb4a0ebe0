namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// What the user selected, as CommunicationSelectionChangedMessage carries it: a contact (from
/// the contact list or the favourites), a call of the call handler, a direct-dial number or a
/// door function.
/// </summary>
public enum SelectionType
{
    VCardContact = 0,
    Favorites = VCardContact,
    Indirect = VCardContact,

    Call = 1,
    CallHandler = Call,

    DirectDial = 2,
    DirectDialPhoneNumber = DirectDial,

    DoorFunction = 3
}
