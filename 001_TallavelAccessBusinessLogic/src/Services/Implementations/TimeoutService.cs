/*
 * Tracks keyed items that each expire at a target time and raises TimeoutReached once for each
 * item that expires. Items live in a concurrent dictionary keyed by TimeoutItem.Key, and a 100 ms
 * repeating timer scans them on each tick. AddItem starts the timer when it is not running; Remove
 * stops it once the dictionary is empty; Reset drops everything except SystemReLogOn items. The
 * timer raises Elapsed on a thread-pool thread, so TimeoutReached handlers run there, not on the
 * caller's thread.
 */
namespace Tallavel.Access.BusinessLogic.Services.Implementations
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    using Tallavel.Access.BusinessLogic.Services.Entities;

    using Timer = System.Timers.Timer;

    internal class TimeoutService : ITimeoutService, IDisposable
    {
        private bool disposed;

        private readonly ConcurrentDictionary<string, TimeoutItem> timeoutItems = new ConcurrentDictionary<string, TimeoutItem>();

        /// <summary>
        /// The 100 ms interval sets the resolution: an item fires on the first tick after its
        /// target time, so up to about 100 ms late.
        /// </summary>
        private readonly Timer timer = new Timer(100);

        public TimeoutService()
        {
            this.timer.AutoReset = true;
            this.timer.Elapsed += this.Timer_Elapsed;
        }

        public event EventHandler<TimeoutReachedEventArgs> TimeoutReached;

        public void Reset()
        {
            // The SystemReLogOn items are copied out before Clear, because they must survive the
            // reset.
            var systemResets =
                this.timeoutItems.Values.Where(ti => ti.ItemType == TimeoutItemType.SystemReLogOn)
                    .ToArray();

            this.timer.Stop();
            this.timeoutItems.Clear();

            if (!systemResets.Any())
            {
                return;
            }

            foreach (var timeoutItem in systemResets)
            {
                // The same item objects are added back, which also restarts the timer that was
                // stopped above.
                this.AddItem(timeoutItem);
            }
        }

        public void AddItem(int systemId, string id, object value, int timeout, TimeoutItemType itemType)
        {
            var item = TimeoutItem.Create(systemId, id, value, timeout, itemType);
            this.AddItem(item);
        }

        public void Remove(int systemId, string id)
        {
            // Rebuilds the key as "systemId_id", for example 3 and "call7" give "3_call7"; nothing
            // is removed unless an item is stored under that exact key.
            var key = $"{systemId}_{id}";

            if (this.timeoutItems.ContainsKey(key))
            {
                this.timeoutItems.TryRemove(key, out var _);
            }

            // Stops the timer once nothing is left, so an idle service does not keep ticking.
            if (this.timeoutItems.IsEmpty)
            {
                this.timer.Stop();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool dispose)
        {
            // The flag makes repeated Dispose calls harmless; the timer is stopped, unhooked and
            // disposed only once.
            if (this.disposed || !dispose)
            {
                return;
            }

            this.disposed = true;

            this.timer.Stop();
            this.timer.Elapsed -= this.Timer_Elapsed;
            this.timer.Dispose();
        }

        protected virtual void OnTimeoutReached(TimeoutReachedEventArgs e)
        {
            this.TimeoutReached?.Invoke(this, e);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Items are snapshotted first so the dictionary can change while expired items are
            // processed.
            var timeoutedItems = this.timeoutItems.Values.Where(x => x.TargetTime < DateTime.Now).ToArray();
            if (!timeoutedItems.Any())
            {
                return;
            }

            foreach (var timeout in timeoutedItems)
            {
                // This Remove overload succeeds only if the key still maps to this same item, so
                // an item replaced by AddItem after the snapshot is neither removed nor reported.
                if (!((ICollection<KeyValuePair<string, TimeoutItem>>)this.timeoutItems).Remove(
                        new KeyValuePair<string, TimeoutItem>(timeout.Key, timeout)))
                {
                    continue;
                }

                // The event is raised only after its item has been removed, so each expiry is
                // reported at most once even if ticks overlap.
                this.OnTimeoutReached(TimeoutReachedEventArgs.Create(timeout.Key, timeout.Value, timeout.ItemType));
            }
        }

        private void AddItem(TimeoutItem item)
        {
            // An existing item with the same key is dropped first, so adding again restarts that
            // key's timeout with the new item.
            if (this.timeoutItems.ContainsKey(item.Key))
            {
                this.timeoutItems.TryRemove(item.Key, out var _);
            }

            this.timeoutItems.TryAdd(item.Key, item);

            // Starts the timer only when it is not already running, so adding items does not reset
            // the tick schedule.
            if (!this.timeoutItems.IsEmpty && !this.timer.Enabled)
            {
                this.timer.Start();
            }
        }
    }
}
