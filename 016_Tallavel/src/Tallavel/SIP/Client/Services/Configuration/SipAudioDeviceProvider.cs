/*
 * Lists the audio devices seen by the PortSIP SDK through two SDK instances that it creates and
 * initializes in its constructor. One serves regular devices, and the other, set up with one
 * different initialize argument, serves virtual devices. Each listing picks an instance by its
 * flag and takes that instance's lock. It then walks device indices from 0 to the SDK's count and
 * keeps each device whose name lookup succeeds, repairing some umlaut sequences in the name.
 * GetDeviceNameForId searches only the regular lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Ninject.Extensions.Logging;
using PortSIP;
using Tallavel.SIP.Client.PortSip;

namespace Tallavel.SIP.Client.Services.Configuration
{
    public sealed class SipAudioDeviceProvider
    {
        /// <summary>
        /// The lock objects are static while the SDK instances belong to each provider, so listings
        /// are serialized across all providers of the same kind, not just within one instance.
        /// </summary>
        private static readonly object portSipSdkLibLock = new object();
        private static readonly object virtualPortSipSdkLibLock = new object();
        private readonly ILogger logger_;

        private readonly PortSIPLib portSipSdkLib_ = new PortSIPLib(null);
        private readonly PortSIPLib virtualPortSipSdkLib_ = new PortSIPLib(null);


        public SipAudioDeviceProvider(ILogger logger)
        {
            logger_ = logger;

            Random random = new Random();

            // Random.Next excludes its upper bound, so each instance binds a UDP port from 50000
            // to 65533. The two instances draw separately and could get the same number.
            var localSipPort = random.Next(50000, 65534);

            portSipSdkLib_.createCallbackHandlers();
            portSipSdkLib_.initialize(TRANSPORT_TYPE.TRANSPORT_UDP, "0.0.0.0", localSipPort,
                PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE, string.Empty, 0, "DUMMY", 0, 1, "/", string.Empty, false);


            virtualPortSipSdkLib_.createCallbackHandlers();
            localSipPort = random.Next(50000, 65534);
            virtualPortSipSdkLib_.initialize(TRANSPORT_TYPE.TRANSPORT_UDP, "0.0.0.0", localSipPort,
                PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE, string.Empty, 0, "DUMMY", 1, 1, "/", string.Empty, false);
        }

        /// <summary>
        /// True only if the regular SDK reports at least one recording device and at least one
        /// playout device. Any exception is written to the console and rethrown unchanged.
        /// </summary>
        public bool CheckForUsableDevices()
        {
            try
            {
                int recordingDeviceNumber = portSipSdkLib_.getNumOfRecordingDevices();
                int playbackDeviceNumber = portSipSdkLib_.getNumOfPlayoutDevices();
                return playbackDeviceNumber > 0 && recordingDeviceNumber > 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public SipAudioDevice[] ListSpeakerDevices()
        {
            return ListSpeakerDevices(false);
        }

        /// <summary>
        /// Without the flag, the regular SDK instance and its lock are used; with it, the virtual
        /// instance and its own lock.
        /// </summary>
        public SipAudioDevice[] ListSpeakerDevices(bool listVirtualDevices)
        {
            var selectedPortSipSdkLib = portSipSdkLib_;
            var selectedLockObject = portSipSdkLibLock;

            if (listVirtualDevices)
            {
                selectedPortSipSdkLib = virtualPortSipSdkLib_;
                selectedLockObject = virtualPortSipSdkLibLock;
            }

            lock (selectedLockObject)
            {
                logger_.Debug("Listing render devices:");

                var devices = new Collection<SipAudioDevice>();

                var numOfPlayoutDevices = selectedPortSipSdkLib.getNumOfPlayoutDevices();
                // The device's position in the SDK list becomes its Id. A failed name lookup skips
                // that index, so returned Ids can have gaps, e.g. 0 and 2 when index 1 fails.
                for (var deviceId = 0; deviceId < numOfPlayoutDevices; deviceId++)
                {
                    // Setting Length to 256 gives the builder room for the 256 characters that the
                    // name call is told it may write.
                    var name = new StringBuilder {Length = 256};
                    var result = selectedPortSipSdkLib.getPlayoutDeviceName(deviceId, name, 256);
                    if (result == (int)PortSipSdkError.SUCCESS)
                    {
                        var device = new SipAudioDevice {Direction = DirectionType.Render, Id = deviceId, Name = CleanDeviceName(name)};
                        logger_.Debug("{0}", device);
                        devices.Add(device);
                    }
                }

                return devices.ToArray();
            }
        }

        public SipAudioDevice[] ListRecordingDevices()
        {
            return ListRecordingDevices(false);
        }

        public SipAudioDevice[] ListRecordingDevices(bool listVirtualDevices)
        {
            var selectedPortSipSdkLib = portSipSdkLib_;
            var selectedLockObject = portSipSdkLibLock;

            if (listVirtualDevices)
            {
                selectedPortSipSdkLib = virtualPortSipSdkLib_;
                selectedLockObject = virtualPortSipSdkLibLock;
            }

            lock (selectedLockObject)
            {
                logger_.Debug("Listing capture devices:");

                var numOfRecordingDevices = selectedPortSipSdkLib.getNumOfRecordingDevices();
                var devices = new Collection<SipAudioDevice>();
                for (var deviceId = 0; deviceId < numOfRecordingDevices; deviceId++)
                {
                    var name = new StringBuilder {Length = 256};
                    var result = selectedPortSipSdkLib.getRecordingDeviceName(deviceId, name, 256);
                    if (result == (int)PortSipSdkError.SUCCESS)
                    {
                        var device = new SipAudioDevice {Direction = DirectionType.Capture, Id = deviceId, Name = CleanDeviceName(name)};
                        logger_.Debug("{0}", device);
                        devices.Add(device);
                    }
                }

                return devices.ToArray();
            }
        }

        public SipAudioDevice GetDeviceNameForId(string id, bool captureDevices)
        {
            var devices = captureDevices ? ListRecordingDevices() : ListSpeakerDevices();

            // Compares id with each device Id's decimal text, so "7" finds device 7 but "07" or "
            // 7" do not. Returns null when nothing matches.
            return devices.FirstOrDefault(d => d.Id.ToString().Equals(id));
        }

        /// <summary>
        /// Replaces only the three two-character sequences shown with ä, ö and ü, and leaves any
        /// other text unchanged. The Contains checks skip Replace when a sequence is absent.
        /// </summary>
        private static string CleanDeviceName(StringBuilder rawName)
        {
            var name = rawName.ToString();

            if (name.Contains("Ã¤"))
            {
                name = name.Replace("Ã¤", "ä");
            }

            if (name.Contains("Ã¶"))
            {
                name = name.Replace("Ã¶", "ö");
            }

            if (name.Contains("Ã¼"))
            {
                name = name.Replace("Ã¼", "ü");
            }

            return name;
        }
    }
}
