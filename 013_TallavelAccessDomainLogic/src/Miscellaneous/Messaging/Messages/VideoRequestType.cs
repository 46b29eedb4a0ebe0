namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// Start or stop of a call's video stream (CallVideoStreamControlMessage).
/// </summary>
public enum VideoRequestType
{
    StartRequest,
    StopRequest
}
