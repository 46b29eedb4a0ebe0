/*
 * Names three voice-mail filters: all, new and acknowledged.
 */
namespace Tallavel.Access.Concierge.Views.Journal
{
    internal enum VoiceMailRecordFilter
    {
        All,
        NewVoiceMails,
        AcknowledgedVoiceMails
    }
}
