/*
 * Static helpers that query the machine on every call: audio endpoints through CSCore's Core Audio
 * wrapper, telephony devices from the IConfigService resolved through the Ninject kernel, and
 * network adapters from System.Net.NetworkInformation. Nothing is cached, so each property read
 * enumerates the devices again. SettingsHandler uses the telephony and render lists to choose
 * defaults and to check saved devices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CSCore.CoreAudioAPI;
using Ninject;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.SipPlugin.Services.ConfigService;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    public static class SystemDataProvider
    {
        /// <summary>
        /// Lists active output endpoints only, each wrapped as an AudioDevice built from its id and
        /// friendly name; the array is taken after the enumerator is disposed.
        /// </summary>
        public static IReadOnlyCollection<AudioDevice> RenderAudioDevices
        {
            get
            {
                var devices = new Collection<AudioDevice>();
                using (var devEnumerator = new MMDeviceEnumerator())
                using (var endpoints = devEnumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active))
                {
                    foreach (var mmd in endpoints)
                    {
                        devices.Add(AudioDevice.Create(mmd.DeviceID, mmd.FriendlyName));
                    }
                }

                return devices.ToArray();
            }
        }

        /// <summary>
        /// Same as the render list but for active input endpoints.
        /// </summary>
        public static IReadOnlyCollection<AudioDevice> CaptureAudioDevices
        {
            get
            {
                var devices = new Collection<AudioDevice>();
                using (var devEnumerator = new MMDeviceEnumerator())
                using (var endpoints = devEnumerator.EnumAudioEndpoints(DataFlow.Capture, DeviceState.Active))
                {
                    foreach (var mmd in endpoints)
                    {
                        devices.Add(AudioDevice.Create(mmd.DeviceID, mmd.FriendlyName));
                    }
                }

                return devices.ToArray();
            }
        }

        /// <summary>
        /// Builds a new TelephonyDevice marked Render for each entry the config service reports,
        /// keeping its id and name in the same order.
        /// </summary>
        public static IReadOnlyCollection<TelephonyDevice> RenderTelephonyDevices
        {
            get
            {
                var availableDevices = KernelProvider.Instance.Get<IConfigService>().AvailableRenderDevices;
                var telephonyDevices = new TelephonyDevice[availableDevices.Length];
                for (var i = 0; i < telephonyDevices.Length; i++)
                {
                    telephonyDevices[i] = new TelephonyDevice
                    {
                        Id = availableDevices[i].Id,
                        Name = availableDevices[i].Name,
                        DeviceType = TelephonyDeviceType.Render
                    };
                }

                return telephonyDevices;
            }
        }

        /// <summary>
        /// Same as the render list but marked Capture and taken from the service's capture entries.
        /// </summary>
        public static IReadOnlyCollection<TelephonyDevice> CaptureTelephonyDevices
        {
            get
            {
                var availableDevices = KernelProvider.Instance.Get<IConfigService>().AvailableCaptureDevices;
                var telephonyDevices = new TelephonyDevice[availableDevices.Length];
                for (var i = 0; i < telephonyDevices.Length; i++)
                {
                    telephonyDevices[i] = new TelephonyDevice
                    {
                        Id = availableDevices[i].Id,
                        Name = availableDevices[i].Name,
                        DeviceType = TelephonyDeviceType.Capture
                    };
                }

                return telephonyDevices;
            }
        }

        /// <summary>
        /// Matches the friendly name case-insensitively among active capture endpoints; if none
        /// matches, it falls back to the default multimedia capture endpoint.
        /// </summary>
        public static MMDevice GetAudioCaptureDeviceForFriendlyName(string friendlyName)
        {
            return GetAvailableAudioDevices(true)
                .FirstOrDefault(dv => dv.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase))
                    ?? GetDefaultAudioDevice(true);
        }

        /// <summary>
        /// Returns all system devices in for microphones or speakers
        /// </summary>
        public static MMDevice[] GetAvailableAudioDevices(bool microphones)
        {
            // Only active endpoints are listed; disabled or unplugged devices are left out.
            using (var devEnumerator = new MMDeviceEnumerator())
            {
                return devEnumerator.EnumAudioEndpoints(microphones ? DataFlow.Capture : DataFlow.Render,
                    DeviceState.Active).ToArray();
            }
        }

        /// <summary>
        /// Asks for the endpoint the system uses for the Multimedia role in the chosen direction.
        /// </summary>
        public static MMDevice GetDefaultAudioDevice(bool microphone)
        {
            using (var devEnumerator = new MMDeviceEnumerator())
            {
                return devEnumerator.GetDefaultAudioEndpoint(microphone ? DataFlow.Capture : DataFlow.Render,
                    Role.Multimedia);
            }
        }

        /// <summary>
        /// Keeps adapters that are up, not loopback, and whose description does not contain
        /// "VMware", "VirtualBox" or "Npcap" (case-sensitive), then sorts the result by
        /// DisplayValue.
        /// </summary>
        public static NetworkInterfaceWrapper[] ListActiveNetworkCards()
        {
            var activeNetworkCards = new Collection<NetworkInterfaceWrapper>();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces().Where(nic =>
                nic.OperationalStatus.Equals(OperationalStatus.Up)
                && !nic.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback)
                && !nic.Description.Contains("VMware")
                && !nic.Description.Contains("VirtualBox")
                && !nic.Description.Contains("Npcap")))
            {
                // Adapters with only IPv6 unicast addresses are skipped, because a caller such as
                // GetLocalIpAddress needs an IPv4 address.
                var v4AddressInfo = networkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(ni => ni.Address.AddressFamily.Equals(AddressFamily.InterNetwork));
                if (v4AddressInfo == null)
                {
                    continue;
                }

                activeNetworkCards.Add(new NetworkInterfaceWrapper(networkInterface));
            }

            return activeNetworkCards.OrderBy(x => x.DisplayValue).ToArray();
        }

        /// <summary>
        /// Returns a new empty dictionary on each call.
        /// </summary>
        public static IDictionary<string, string> ListSystemRingtones() => new Dictionary<string, string>();

        public static IPAddress GetLocalIpAddress(string interfaceId)
        {
            var nic = ListActiveNetworkCards().FirstOrDefault(ni => ni.Id.Equals(interfaceId, StringComparison.OrdinalIgnoreCase));
            if (nic != null)
            {
                return IPAddress.Parse(nic.IpAddress);
            }

            return IPAddress.Any;
        }
    }
}
