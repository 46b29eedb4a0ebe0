namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// Source of a JournalRecordUpdateMessage: missed calls come from the call detail records, new
/// messages from the voice mail records. The other names are the ones the view models use.
/// </summary>
public enum JournalSourceHandler
{
    CallDetailRecordHandler = 0,
    DetailRecordHandler = CallDetailRecordHandler,
    CallHandler = CallDetailRecordHandler,
    VoicePhone = CallDetailRecordHandler,

    VoiceMailRecordHandler = 1,
    VoiceMailHandler = VoiceMailRecordHandler
}
