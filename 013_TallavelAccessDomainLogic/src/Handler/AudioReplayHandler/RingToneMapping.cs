/*
 * Stored ring tone assignment. The first constructor creates a system mapping for a call category
 * with an empty call number. The second creates a Unique mapping bound to one call number.
 */
using Tallavel.Access.DomainLogic.Services;

namespace Tallavel.Access.DomainLogic.Handler.AudioReplayHandler
{
	public class RingToneMapping : LiteDbBaseStorageItem
	{
		public string CallNumber { get; set; } = string.Empty;

		public RingToneMapping(string owner, RingToneTypeMapping typeMapping, string jingleName)
		{
			Owner = owner;
			TypeMapping = typeMapping;
			JingleName = jingleName;
		}

		public RingToneMapping(string owner, string callNumber, string jingleName)
		{
			TypeMapping = RingToneTypeMapping.Unique;

			Owner = owner;
			CallNumber = callNumber;
			JingleName = jingleName;
		}

		public RingToneTypeMapping TypeMapping { get; set; }
		public string JingleName { get; set; }
	}
}
