// Stand-in for the audio endpoint enumeration of CSCore.CoreAudioAPI (not served by NuGet), written for this
// project from its callers. It reaches no audio system: every enumeration is empty and there is no default
// endpoint.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow
    {
        Render,
        Capture
    }

    public enum DeviceState
    {
        Active = 1
    }

    public enum Role
    {
        Multimedia = 1
    }

    /// <summary>An audio endpoint.</summary>
    public class MMDevice
    {
        public MMDevice(string deviceId, string friendlyName)
        {
            DeviceID = deviceId;
            FriendlyName = friendlyName;
        }

        public string DeviceID { get; }

        public string FriendlyName { get; }
    }

    /// <summary>The endpoints found by an enumeration.</summary>
    public class MMDeviceCollection : IEnumerable<MMDevice>, IDisposable
    {
        private readonly IReadOnlyList<MMDevice> devices_;

        public MMDeviceCollection(IReadOnlyList<MMDevice> devices)
        {
            devices_ = devices;
        }

        public IEnumerator<MMDevice> GetEnumerator() => devices_.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    /// <summary>Enumerates audio endpoints; this stand-in finds none.</summary>
    public class MMDeviceEnumerator : IDisposable
    {
        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask) => new MMDeviceCollection(Array.Empty<MMDevice>());

        /// <summary>The default endpoint of the flow and role, or null when there is none.</summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => null;

        public void Dispose()
        {
        }
    }
}
