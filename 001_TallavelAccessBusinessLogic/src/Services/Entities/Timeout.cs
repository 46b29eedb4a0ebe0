using System;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// Defines a timeout item
    /// </summary>
    public class TimeoutItem
    {
        private TimeoutItem(int systemId, string id, object value, int timeout, TimeoutItemType itemType)
        {
            // Key is derived from SystemId and Id, so SystemId 42 and Id "door" give "42_door".
            // Changing either property changes the key.
            this.SystemId = systemId;
            this.Id = id;
            this.Value = value;
            this.ItemType = itemType;
            // TargetTime is set through UpdateTargetTime so a new item and a later update get the
            // same handling of negative timeouts.
            this.UpdateTargetTime(timeout);

        }

        /// <summary>
        /// The key
        /// </summary>
        public string Key => $"{this.SystemId}_{this.Id}";

        /// <summary>
        /// The id of the SystemViewModel this data belongs to (hash code of the host).
        /// </summary>
        public int SystemId { get; set; }

        /// <summary>
        /// The statepoint address (without the system id) or unique id like CallId
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The value to set.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// If this time is exceeded, the value is applied.
        /// </summary>
        public DateTime TargetTime { get; private set; }

        /// <summary>
        /// The type of timeout item
        /// </summary>
        public TimeoutItemType ItemType { get; }

        /// <summary>
        /// Creates a new <see cref="TimeoutItem"/>.
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="timeout"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static TimeoutItem Create(int systemId, string id, object value, int timeout = 500, TimeoutItemType itemType = TimeoutItemType.StatePoint)
            => new TimeoutItem(systemId, id, value, timeout, itemType);

        /// <summary>
        /// Updates <see cref="TargetTime"/>.
        /// </summary>
        /// <param name="timeout"></param>
        public void UpdateTargetTime(int timeout = 500)
        {
            // A negative timeout is replaced by 100 ms, not by zero. For example, -5 gives now +
            // 100 ms. A timeout of 0 makes the item due at once.
            if (timeout < 0)
            {
                timeout = 100;
            }
            // This uses local time, so due checks must also compare against DateTime.Now. A clock
            // change moves the moment the item is due.
            this.TargetTime = DateTime.Now.AddMilliseconds(timeout);
        }
    }
}
