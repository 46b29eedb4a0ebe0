/*
 * Count and permanence flag for one tracked subscription key; a new item counts one holder.
 */
namespace Tallavel.Access.DomainLogic.Services.SubscriptionTracking
{
	internal class TrackedSubscriptionItem
	{
		#region CONSTRUCTION

		public TrackedSubscriptionItem(bool isPermanent = false)
		{
			IsPermanent = isPermanent;
		}

		#endregion

		#region PROPERTIES

		public int Counter { get; set; } = 1;
		public bool IsPermanent { get; }

		#endregion
	}
}
