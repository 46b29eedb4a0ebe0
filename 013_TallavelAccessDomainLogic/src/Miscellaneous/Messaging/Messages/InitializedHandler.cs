namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// The handler an initialisation request is meant for, or the one that reports it has finished
/// (DomainLogicHandlerInitializationRequestedMessage / ...CompletedMessage).
/// </summary>
public enum InitializedHandler
{
    CallHandler,
    CameraHandler,
    VCardHandler,
    CallDetailRecordHandler,
    VoiceMailRecordHandler,
    ImageMemoryHandler,
    AutomationHandler,
    CallReroutingHandler,
    DoorFunctionHandler,
    AwayFunctionHandler
}
