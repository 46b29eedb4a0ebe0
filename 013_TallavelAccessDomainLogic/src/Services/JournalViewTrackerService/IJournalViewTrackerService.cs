/*
 * Declares a tracker that holds one timestamp for call detail records and one for voice-mail
 * records, each moved forward by its own Update call.
 */
namespace Tallavel.Access.DomainLogic.Services.JournalViewTrackerService;

using System;

public interface IJournalViewTrackerService {

    DateTime CallDetailRecordTimeStamp { get; }

    DateTime VoiceMailRecordTimeStamp { get; }

    void Initialize();

    void UpdateCallDetailRecordTimeStamp();

    void UpdateVoiceMailRecordTimeStamp();
}
