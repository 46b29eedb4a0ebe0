using System;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// Defines event data for <see cref="IBusinessHandler.TimeoutReached"/>.
    /// </summary>
    public class TimeoutReachedEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is private, so instances come only from Create. All three values are
        /// fixed after construction, and Key is stored as given.
        /// </summary>
        private TimeoutReachedEventArgs(string key, object value, TimeoutItemType itemType)
        {
            this.Value = value;
            this.Key = key;
            this.ItemType = itemType;
        }

        /// <summary>
        /// The value of the item.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// The unique key of the item (address or call id).
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Determines what type of item is represented in this call
        /// </summary>
        public TimeoutItemType ItemType { get; }

        /// <summary>
        /// Creates a new <see cref="TimeoutReachedEventArgs"/>.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static TimeoutReachedEventArgs Create(string key, object value, TimeoutItemType itemType) => new TimeoutReachedEventArgs(key, value, itemType);
    }
}
