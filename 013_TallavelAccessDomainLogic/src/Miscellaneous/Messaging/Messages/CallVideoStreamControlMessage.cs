/*
 * Message asking for control of a call's video. It names the kind of request and the camera entity
 * it applies to, and instances come from Create.
 */
using Tallavel.Access.DomainLogic.Handler.CallHandler;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class CallVideoStreamControlMessage : MessagingParameter
{
    private CallVideoStreamControlMessage(object sender, VideoRequestType requestType, string cameraEntity) :
        base(sender)
    {
        RequestType = requestType;
        CameraEntity = cameraEntity;
    }

    public VideoRequestType RequestType { get; }

    public string CameraEntity { get; }

    public static CallVideoStreamControlMessage Create(object sender, VideoRequestType requestType,
        string cameraEntity)
    {
        return new CallVideoStreamControlMessage(sender, requestType, cameraEntity);
    }

    public override string ToString()
    {
        // Formats the message name, request type and camera entity as one bracketed string.
        return $"['{nameof(CallVideoStreamControlMessage)}': '{RequestType}', '{CameraEntity}']";
    }
}
