/*
 * Internal enum naming the two journal item kinds, matching the two timestamps of
 * IJournalViewTrackerService.
 */
namespace Tallavel.Access.DomainLogic.Services.JournalViewTrackerService;

internal enum TrackItemType {
    CallDetailRecord,
    VoiceMailRecord
}
