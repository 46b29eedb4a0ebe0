/*
 * Internal message requesting a ring tone. CallNumber and VCardType are set after construction and
 * start as null and the enum default.
 */
using VCardService = Tallavel.Access.WebSocketModule.Services.VCardService;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

internal class RingToneRequestedMessage : MessagingParameter
{
    public RingToneRequestedMessage(object sender) : base(sender)
    {
    }

    public string CallNumber { get; set; }

    public VCardService.VCardType VCardType { get; set; }
}
