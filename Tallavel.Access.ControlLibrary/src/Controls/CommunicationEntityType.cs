namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Kinds of communication partners the lists show with their own icon.</summary>
    public enum CommunicationEntityType
    {
        Internal,
        ExternalDevice,
        Concierge,
        Community,
        PhoneNumber,
        CallGroup,
        QrCode,
        Group
    }
}
