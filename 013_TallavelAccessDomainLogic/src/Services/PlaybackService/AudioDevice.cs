/*
 * Describes an audio playback or capture device and defines its identity by source. WASAPI devices
 * compare and hash by their Guid, and all other sources by their numeric Index. Two objects with
 * different display names can therefore still be equal.
 */
using System;

namespace Tallavel.Access.DomainLogic.Services.PlaybackService
{
	public class AudioDevice : IEquatable<AudioDevice>
	{
		public AudioDevice(Guid id, string displayName, AudioDeviceType deviceType = AudioDeviceType.Playback)
		{
			Id = id;
			DisplayName = displayName;
			DeviceType = deviceType;
		}

		public Guid Id { get; set; }
		/// <summary>
		/// Identity key for non-WASAPI sources. It defaults to 0, so devices whose index was never
		/// set compare equal.
		/// </summary>
		public int Index { get; set; }
		public bool IsDefault { get; set; }
		public string DisplayName { get; set; }
		public DeviceSource DeviceSource { get; set; }
		public AudioDeviceType DeviceType { get; set; }

		public override string ToString()
		{
			return DisplayName;
		}

		public string GetDescription()
		{
			// WASAPI devices are described by Id and all others by Index, the same key that Equals
			// uses.
			return DeviceSource == DeviceSource.Wasapi
				? $"[{DeviceSource}, {this.Id}, {DisplayName}, {DeviceType}]"
				: $"[{DeviceSource}, {this.Index}, {DisplayName}, {DeviceType}] ";
		}

		public bool Equals(AudioDevice other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// This instance's DeviceSource alone picks the key; the other device's source is not
			// compared.
			return DeviceSource == DeviceSource.Wasapi ? this.Id.Equals(other.Id) : Index.Equals(other.Index);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact type check means a subclass instance never equals a plain AudioDevice
			// through this overload.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((AudioDevice)obj);
		}

		public override int GetHashCode()
		{
			// Uses the same key as Equals, so equal devices give equal hash codes in sets and
			// dictionaries.
			return DeviceSource == DeviceSource.Wasapi ? Id.GetHashCode() : Index.GetHashCode();
		}
	}
}
