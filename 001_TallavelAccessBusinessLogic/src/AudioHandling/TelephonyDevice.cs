using System;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// A microphone or speaker the SIP stack can use, as stored in the telephony settings. Two
    /// instances are the same device when Id and DeviceType match, so a stored device is found
    /// again in a fresh device list.
    /// </summary>
    public class TelephonyDevice : IEquatable<TelephonyDevice>
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public TelephonyDeviceType DeviceType { get; set; }

        public bool Equals(TelephonyDevice other) =>
            other is not null && string.Equals(this.Id, other.Id) && this.DeviceType == other.DeviceType;

        public override bool Equals(object obj) => this.Equals(obj as TelephonyDevice);

        public override int GetHashCode() => HashCode.Combine(this.Id, this.DeviceType);

        public override string ToString() => this.Name;
    }
}
