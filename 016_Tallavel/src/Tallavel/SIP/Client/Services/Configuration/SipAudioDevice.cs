/*
 * Plain data for one audio device: its index in the SDK's device list, its display name and its
 * capture or render direction.
 */
namespace Tallavel.SIP.Client.Services.Configuration
{
	public class SipAudioDevice
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public DirectionType Direction { get; set; }

        public override string ToString()
		{
			return $"Audio device '{Id}'/'{Direction}'/'{Name}'";
		}
	}
}
