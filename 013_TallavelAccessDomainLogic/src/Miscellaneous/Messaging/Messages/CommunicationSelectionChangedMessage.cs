/*
 * Message reporting what is selected for communication, either a VCardViewModel or a direct dial
 * number, together with the selection type.
 */
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class CommunicationSelectionChangedMessage : MessagingParameter
{
    private CommunicationSelectionChangedMessage(object sender, SelectionType currentSelectionType,
        VCardViewModel vCardViewModel) : base(sender)
    {
        CurrentSelectionType = currentSelectionType;
        SelectedViewModel = vCardViewModel;
        // Set to empty rather than null, so a view-model selection never exposes a null number.
        DirectDialNumber = string.Empty;
    }

    private CommunicationSelectionChangedMessage(object sender, SelectionType currentSelectionType,
        string directDialNumber) : base(sender)
    {
        CurrentSelectionType = currentSelectionType;
        // A direct number carries no view model.
        SelectedViewModel = null;
        DirectDialNumber = directDialNumber;
    }

    public SelectionType CurrentSelectionType { get; }

    public VCardViewModel SelectedViewModel { get; }

    public string DirectDialNumber { get; }

    /// <summary>
    /// A call with only two arguments picks this overload with a null view model, which gives
    /// neither a view model nor a number.
    /// </summary>
    public static CommunicationSelectionChangedMessage Create(object sender, SelectionType currentSelectionType,
        VCardViewModel vCardViewModel = null)
    {
        return new CommunicationSelectionChangedMessage(sender, currentSelectionType, vCardViewModel);
    }

    public static CommunicationSelectionChangedMessage Create(object sender, SelectionType currentSelectionType,
        string directDialNumber)
    {
        return new CommunicationSelectionChangedMessage(sender, currentSelectionType, directDialNumber);
    }
}
