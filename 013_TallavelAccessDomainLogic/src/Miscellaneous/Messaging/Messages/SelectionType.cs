namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// What the user selected, as CommunicationSelectionChangedMessage carries it: a contact (from
/// the contact list or the favourites), a call of the call handler, a direct-dial number or a
/// door function. The default (nothing picked yet, or the selection reset) is the call selection,
/// since the code reads VCardContact as "a contact was picked".
/// </summary>
public enum SelectionType
{
    Call = 0,
    CallHandler = Call,

    VCardContact = 1,
    Favorites = VCardContact,
    Indirect = VCardContact,

    DirectDial = 2,
    DirectDialPhoneNumber = DirectDial,

    DoorFunction = 3
}
