/*
 * Converts an Envelope into the text to send and parses a received message into a
 * CreateEnvelopeResult.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.WebSocketMessageService
{
    using Protocol;

    internal interface IWebSocketMessageService
    {
        bool CreateSendMessage(Envelope envelopeToSend, out string messageToSend);

        CreateEnvelopeResult DeserializeEnvelope(string receivedMessage);
    }
}
