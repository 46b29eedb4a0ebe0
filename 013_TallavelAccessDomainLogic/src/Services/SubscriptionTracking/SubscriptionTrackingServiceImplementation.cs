/*
 * Reference-counts subscription keys in a concurrent dictionary so callers learn when a key moves
 * between unused and used. AddSubscription returns true when a key is first tracked or its count
 * rises from zero to one. The remove methods return true when the count reaches zero. Entries are
 * only counted down and never removed, and Initialize clears them all. System and ordinary
 * subscriptions share the same dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.DomainLogic.Services.SubscriptionTracking
{
	internal class SubscriptionTrackingServiceImplementation : LoggingBase, ISubscriptionTrackingService
	{
		#region CONSTRUCTION AND INITIALIZATION

		// constructor
		public SubscriptionTrackingServiceImplementation(ILogger logger)
			: base(logger)
		{
		}

		public void Initialize()
		{
			Logger.Debug("Initializing tracking service.");
			subscriptionTrackingDictionary_.Clear();
		}

		#endregion

		#region PUBLIC METHODS

		public bool AddSystemSubscription(string subscription)
		{
			// Unlike AddSubscription, an existing key returns false even when its count had fallen
			// to zero, and the increment runs without locking the item.
			if (subscriptionTrackingDictionary_.ContainsKey(subscription))
			{
				subscriptionTrackingDictionary_[subscription].Counter++;
				return false;
			}

			// Only this path creates a permanent item; an ordinary key that already exists stays
			// non-permanent.
			var newItem = new TrackedSubscriptionItem(true);
			subscriptionTrackingDictionary_.TryAdd(subscription, newItem);
			return true;
		}

		public bool RemoveSystemSubscription(string subscription)
		{
			if (subscriptionTrackingDictionary_.ContainsKey(subscription))
			{
				var item = subscriptionTrackingDictionary_[subscription];
				// The count can go below zero here. Example: from a count of 1, the first remove
				// gives 0 and true, and a second gives -1 and true again.
				if (--item.Counter <= 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns only keys that were not tracked before or whose count had dropped to zero. Example: ["a", "a"] on an empty tracker
		/// returns ["a"] and leaves Counter at 2.
		/// </summary>
		public string[] AddSubscriptions(string[] subscriptions)
		{
			return subscriptions.Where(AddSubscription).ToArray();
		}

		public bool AddSubscription(string address)
		{
			var newItem = new TrackedSubscriptionItem();
			// A new item starts at 1, so a first add returns true with no further counting.
			if (subscriptionTrackingDictionary_.TryAdd(address, newItem))
			{
				return true;
			}

			var item = subscriptionTrackingDictionary_[address];
			// Locking the item makes the increment and comparison atomic against
			// RemoveSubscription on the same key. Example: a count of 0 becomes 1 and returns
			// true, while a count of 1 becomes 2 and returns false.
			lock (item)
			{
				return ++item.Counter == 1;
			}
		}

		public string[] RemoveSubscriptions(string[] subscriptions)
		{
			return subscriptions.Where(RemoveSubscription).ToArray();
		}

		public bool RemoveSubscription(string subscription)
		{
			if (!subscriptionTrackingDictionary_.ContainsKey(subscription))
			{
				return false;
			}

			var item = subscriptionTrackingDictionary_[subscription];
			lock (item)
			{
				// A count already at zero stays at zero and returns false, so extra removes never
				// push it negative or report zero twice.
				if (item.Counter < 1)
				{
					return false;
				}

				return --item.Counter == 0;
			}
		}

		#endregion

		#region FIELDS

		private readonly ConcurrentDictionary<string, TrackedSubscriptionItem> subscriptionTrackingDictionary_
			= new ConcurrentDictionary<string, TrackedSubscriptionItem>();

		#endregion
	}
}
