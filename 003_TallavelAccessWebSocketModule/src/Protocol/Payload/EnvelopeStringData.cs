namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// An envelope whose data is one string, such as the base64 content of a TableGetAttachment
    /// reply. String has no parameterless constructor, so this closed type is read with
    /// TryGenerateEnvelopeFromType instead of TryGenerateEnvelope&lt;T&gt;.
    /// </summary>
    internal class EnvelopeStringData : Envelope<string>
    {
    }
}
