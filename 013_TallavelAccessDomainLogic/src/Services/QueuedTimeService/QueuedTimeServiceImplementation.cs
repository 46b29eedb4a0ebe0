/*
 * Runs callbacks at their due times using one one-shot timer over a list of queued items. Every
 * list change stops the timer. Rescheduling then sorts the list by due time and arms the timer for
 * the earliest entry. When the timer fires, the handler removes each item whose due time has
 * passed and runs its callback under the lock, then arms the timer again for the items that
 * remain. Init and CleanUp only clear the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.DomainLogic.Services.QueuedTimeService
{
	internal class QueuedTimeServiceImplementation : IQueuedTimeService, IDisposable
	{
		private readonly ILogger logger_;
		/// <summary>
		/// Static, so every instance of this class shares one lock, although each instance has its
		/// own list and timer.
		/// </summary>
		private static readonly object listAccessGate = new object();
		private bool isDisposed_;
		private readonly List<QueuedItem> queuedItems_ = new List<QueuedItem>();
		private readonly Timer queueTimer_ = new Timer();

		private enum QueuedListAccess
		{
			AddItem,
			RemoveItem
		}

		public QueuedTimeServiceImplementation(
			ILogger logger
		)
		{
			logger_ = logger;
			// One-shot: the timer fires once, and UpdateDueTimer re-arms it with the interval to
			// the next item.
			queueTimer_.AutoReset = false;
			queueTimer_.Elapsed += QueueTimer__Elapsed;
		}

		public void Init()
		{
			lock (listAccessGate)
			{
				queuedItems_.Clear();
			}
		}

		public void CleanUp()
		{
			lock (listAccessGate)
			{
				queuedItems_.Clear();
			}
		}

		public void EnqueueItem(QueuedItem queuedItem)
		{
			HandleListAccess(QueuedListAccess.AddItem, queuedItem, true);
		}

		public void DequeuedItem(string key)
		{
			// Only the first item with that key is removed; other items sharing the key stay
			// queued.
			if (TryGetQueuedItem(key, out var item))
			{
				HandleListAccess(QueuedListAccess.RemoveItem, item, true);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool dispose)
		{
			if (isDisposed_)
			{
				return;
			}

			if (dispose)
			{
				queueTimer_.Stop();
				queueTimer_.Elapsed -= QueueTimer__Elapsed;
			}

			isDisposed_ = true;
		}

		private void QueueTimer__Elapsed(object sender, ElapsedEventArgs e)
		{
			queueTimer_.Stop();

			lock (listAccessGate)
			{
				// The comparison is strict, so an item due exactly now waits for the next firing,
				// which UpdateDueTimer schedules at least 1 ms ahead.
				var dueItems = queuedItems_.Where(x => x.DueDateTime < DateTime.Now).ToArray();

				foreach (var item in dueItems)
				{
					// 
					// Remove item from list and then invoke the follow up action.
					// 
					HandleListAccess(QueuedListAccess.RemoveItem, item, false);
					// Callbacks run while the lock is held. A callback that enqueues or dequeues
					// re-enters the same lock on this thread, which C# lock allows. A thrown
					// exception is logged, and the loop goes on with the next item.
					try
					{
						item.DueDateTimeExecute.Invoke(item);
					}
					catch (Exception exception)
					{
						if (logger_.IsWarnEnabled)
						{
							logger_.Warn(exception, "");
						}
					}
				}
			}

			// The removals above passed false, so rescheduling happens here once, after all due
			// items have run.
			UpdateDueTimer();
		}

		private void HandleListAccess(QueuedListAccess accessType, QueuedItem queuedItem, bool executeTimerUpdate)
		{
			lock (listAccessGate)
			{
				// Stopping first means that when the list ends up empty, the timer stays off,
				// because the early return skips rescheduling.
				queueTimer_.Stop();
				switch (accessType)
				{
					case QueuedListAccess.AddItem:
						queuedItems_.Add(queuedItem);
						break;
					case QueuedListAccess.RemoveItem:
						queuedItems_.Remove(queuedItem);
						break;
				}

				if (!queuedItems_.Any())
				{
					return;
				}
			}

			// The elapsed handler passes false so it reschedules once at the end rather than after
			// every removal.
			if (executeTimerUpdate)
			{
				UpdateDueTimer();
			}
		}

		private void UpdateDueTimer()
		{
			lock (listAccessGate)
			{
				if (!queuedItems_.Any())
				{
					return;
				}

				// 
				// Sort list to order by shortest timespan in the future.
				// 
				queuedItems_.Sort((QueuedItem item1, QueuedItem item2) =>
				{
					return DateTime.Compare(item1.DueDateTime, item2.DueDateTime);
				});

				// 
				// Get shortest timespan from current item in case it is not identical, as many items may share a equal dure date.
				// 
				var queuedItem = queuedItems_.First();

				// Example: an item due 250 ms from now gives an Interval of 250. An item already
				// past gives a negative span, which is raised to 1 ms because Timer rejects an
				// Interval of zero or less.
				var dueTimeSpan = (queuedItem.DueDateTime - DateTime.Now);
				if (!(dueTimeSpan.TotalMilliseconds > 0d))
				{
					dueTimeSpan = TimeSpan.FromMilliseconds(1d);
				}

				queueTimer_.Interval = dueTimeSpan.TotalMilliseconds;
				queueTimer_.Start();
			}
		}

		private bool TryGetQueuedItem(string id, out QueuedItem queuedItem)
		{
			queuedItem = null;
			lock (listAccessGate)
			{
				// The string == operator compares ordinally. A null key matches only items whose
				// Key is null.
				queuedItem = queuedItems_.FirstOrDefault(x => x.Key == id);
			}

			return queuedItem != null;
		}
	}
}
