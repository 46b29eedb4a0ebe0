/*
 * Tracks, for the current session entity, when call detail records and voice mail records were
 * last viewed, persisted in the LiteDB "viewtime" collection. Initialize loads the owner's rows
 * into an in-memory dictionary and inserts a new row for any of the two types still missing.
 * Initialize must run first: the timestamp properties and the update methods index the dictionary
 * directly and throw KeyNotFoundException for a type that is not loaded. Each update stamps the
 * cached item with the current time and writes it back to the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.JournalViewTrackerService
{
  internal class JournalViewTrackerServiceImplementation : LocalDatabaseBaseService, IJournalViewTrackerService
  {
    private const string JournalCollectionName = "viewtime";
    private readonly Dictionary<TrackItemType, JournalTrackItem> trackedTimeStamps_ = new Dictionary<TrackItemType, JournalTrackItem>();
    public JournalViewTrackerServiceImplementation(ILogger logger, AppCommons appCommons, SessionData sessionData) : base(logger, appCommons, sessionData) { }

    public DateTime CallDetailRecordTimeStamp => trackedTimeStamps_[TrackItemType.CallDetailRecord].TimeStamp;

    public DateTime VoiceMailRecordTimeStamp => trackedTimeStamps_[TrackItemType.VoiceMailRecord].TimeStamp;

    public void Initialize()
    {
      trackedTimeStamps_.Clear();

      using (var database = GetLiteDatabase())
      {
        var collection = database.GetCollection<JournalTrackItem>(JournalCollectionName, BsonAutoId.ObjectId);
        // Only rows whose Owner equals the session's entity id are loaded, so several entities can
        // share one database file.
        var queryResult = collection.Query().Where(x => x.Owner.Equals(SessionData.EntityId)).ToList();

        foreach (var dbItem in queryResult)
        {
          // If the owner has several rows of one type, the last one returned by the query replaces
          // the earlier ones.
          if (trackedTimeStamps_.ContainsKey(dbItem.TrackItemType))
            trackedTimeStamps_[dbItem.TrackItemType] = dbItem;
          else trackedTimeStamps_.Add(dbItem.TrackItemType, dbItem);
        }

        CheckAndAddMissingItem(collection, TrackItemType.CallDetailRecord);
        CheckAndAddMissingItem(collection, TrackItemType.VoiceMailRecord);
      }
    }

    public void UpdateCallDetailRecordTimeStamp()
    {
      UpdateTimeStamp(TrackItemType.CallDetailRecord);
    }

    public void UpdateVoiceMailRecordTimeStamp()
    {
      UpdateTimeStamp(TrackItemType.VoiceMailRecord);
    }

    /// <summary>
    /// A newly created item keeps TimeStamp at DateTime.MinValue, so a type that had no stored row
    /// reads as DateTime.MinValue until its first update.
    /// </summary>
    private void CheckAndAddMissingItem(ILiteCollection<JournalTrackItem> collection, TrackItemType trackItemType)
    {
      if (trackedTimeStamps_.ContainsKey(trackItemType))
        return;

      var item = new JournalTrackItem()
      {
        TrackItemType = trackItemType,
        Owner = SessionData.EntityId
      };

      trackedTimeStamps_.Add(item.TrackItemType, item);
      collection.Insert(item);
    }

    private void UpdateTimeStamp(TrackItemType trackItemType)
    {
      var item = trackedTimeStamps_[trackItemType];
      // DateTime.Now stores local time, not UTC.
      item.TimeStamp = DateTime.Now;

      using (var database = GetLiteDatabase())
        database.GetCollection<JournalTrackItem>(JournalCollectionName, BsonAutoId.ObjectId).Update(item);
    }
  }
}
