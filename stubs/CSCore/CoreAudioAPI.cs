// Stand-in for the audio endpoint enumeration of CSCore.CoreAudioAPI (not served by NuGet), written for this
// project from its callers. On Windows it hands the listing and the default endpoint on to NAudio's
// MMDeviceEnumerator (NAudio 1.10.0, whose enums carry the same values); elsewhere every enumeration is empty and
// there is no default endpoint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>Enumerates audio endpoints through NAudio on Windows; elsewhere it finds none.</summary>
    public class MMDeviceEnumerator : IDisposable
    {
        private readonly NAudio.CoreAudioApi.MMDeviceEnumerator enumerator_ = OperatingSystem.IsWindows() ? new NAudio.CoreAudioApi.MMDeviceEnumerator() : null;

        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask) => new MMDeviceCollection(
            enumerator_?.EnumerateAudioEndPoints((NAudio.CoreAudioApi.DataFlow)dataFlow, (NAudio.CoreAudioApi.DeviceState)stateMask)
                .Select(device => new MMDevice(device.ID, device.FriendlyName)).ToArray() ?? Array.Empty<MMDevice>());

        /// <summary>The default endpoint of the flow and role, or null when there is none.</summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) =>
            enumerator_?.HasDefaultAudioEndpoint((NAudio.CoreAudioApi.DataFlow)dataFlow, (NAudio.CoreAudioApi.Role)role) == true
                && enumerator_.GetDefaultAudioEndpoint((NAudio.CoreAudioApi.DataFlow)dataFlow, (NAudio.CoreAudioApi.Role)role) is { } device
                ? new MMDevice(device.ID, device.FriendlyName)
                : null;

        public void Dispose() => enumerator_?.Dispose();
    }
}
