/*
 * Message telling subscribers that journal records from a given source handler changed, optionally
 * with the latest missed records.
 */
using Tallavel.Access.DomainLogic.Handler;
using System;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class JournalRecordUpdateMessage : MessagingParameter
{
    /// <summary>
    /// Unlike most messages this constructor is public, so the message can also be built without
    /// Create.
    /// </summary>
    public JournalRecordUpdateMessage(object sender, JournalSourceHandler sourceHandler,
        IJournalRecord[] latestMissedRecords) : base(sender)
    {
        SourceHandler = sourceHandler;
        LatestMissedRecords = latestMissedRecords;
    }
    public JournalSourceHandler SourceHandler { get; }

    public IJournalRecord[] LatestMissedRecords { get; }

    public static JournalRecordUpdateMessage Create(object sender, JournalSourceHandler sourceHandler)
    {
        // Supplies an empty array, so LatestMissedRecords is never null when built through this
        // overload.
        return Create(sender, sourceHandler, Array.Empty<IJournalRecord>());
    }

    public static JournalRecordUpdateMessage Create(object sender, JournalSourceHandler sourceHandler,
        IJournalRecord[] latestMissedRecords)
    {
        return new JournalRecordUpdateMessage(sender, sourceHandler, latestMissedRecords);
    }
}
