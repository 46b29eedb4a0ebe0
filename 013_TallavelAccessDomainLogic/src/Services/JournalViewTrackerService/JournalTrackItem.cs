/*
 * LiteDB record holding, per owner, when one journal view type was last stamped; the enum is
 * stored through the integer ItemType.
 */
using LiteDB;
using System;

namespace Tallavel.Access.DomainLogic.Services.JournalViewTrackerService
{
  internal sealed class JournalTrackItem : LiteDbBaseStorageItem
  {
    public int ItemType { get; set; }

    [BsonIgnore]
    public TrackItemType TrackItemType
    {
      get => (TrackItemType)ItemType;
      set => ItemType = (int)value;
    }
    public DateTime TimeStamp { get; set; } = DateTime.MinValue;
  }
}
