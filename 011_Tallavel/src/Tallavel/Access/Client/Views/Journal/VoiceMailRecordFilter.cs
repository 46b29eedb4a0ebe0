/*
 * Voice mail filters. All is zero, so an unset filter shows every record.
 */
namespace Tallavel.Access.Client.Views.Journal
{
    internal enum VoiceMailRecordFilter
    {
        All,
        NewVoiceMails,
        AcknowledgedVoiceMails,
    }
}
