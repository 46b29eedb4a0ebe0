/*
 * Keeps a lock-guarded table of video sources keyed by a generated short id, each built with its
 * own RTP receiver bound to the current address and a port chosen from the range. Creation picks
 * the port and the id and stores the source under one lock, so two concurrent calls cannot get the
 * same port or id. Release and CleanUp take sources out of the table under the lock and dispose
 * them outside it. Init only changes the address and range that later creations use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using GarriTor;
using Ninject.Extensions.Logging;
using Tallavel.Access.VideoReceiverModule.DomainLogic;

namespace Tallavel.Access.VideoReceiverModule
{
    /// <summary>
    /// Hands each new source the lowest port of the range that no source of its own holds and no
    /// other socket listens on, so a released port is handed out again. Until Init the sources
    /// listen on every address.
    /// </summary>
    internal sealed class VideoSourceFactoryImplementation : IVideoSourceFactory
    {
        /// <summary>
        /// Guards the table and the address and range properties; FindFreePort reads the table and
        /// expects its caller to hold this lock.
        /// </summary>
        private readonly object bolt_ = new object();
        private readonly ILogger logger_;
        private readonly IVideoDomainLogicFactory videoDomainLogicFactory_;
        private readonly Dictionary<string, IVideoSource> videoSources_ = new Dictionary<string, IVideoSource>();

        public VideoSourceFactoryImplementation(ILogger logger, IVideoDomainLogicFactory videoDomainLogicFactory)
        {
            logger_ = logger;
            videoDomainLogicFactory_ = videoDomainLogicFactory;
        }

        public IPAddress LocalIpAddress { get; private set; } = IPAddress.Any;

        public int MinVideoPort { get; private set; } = 20000;

        public int MaxVideoPort { get; private set; } = 22000;

        public int CurrentVideoSourcesCount
        {
            get
            {
                lock (bolt_)
                    return videoSources_.Count;
            }
        }

        /// <summary>
        /// Sources made before keep their address and port.
        /// </summary>
        public void Init(in IPAddress localIpAddress, in int minPort = 20000, in int maxPort = 22000)
        {
            if (localIpAddress == null)
                throw new ArgumentNullException(nameof(localIpAddress));

            // IPEndPoint.MinPort is 0, so port 0 is refused: Init(addr, 0, 100) and Init(addr,
            // 30000, 29999) both throw, and the previous settings stay.
            if (minPort < IPEndPoint.MinPort + 1 || maxPort > IPEndPoint.MaxPort || minPort > maxPort)
                throw new ArgumentOutOfRangeException(nameof(minPort), $"Invalid port range {minPort} to {maxPort}.");

            lock (bolt_)
            {
                LocalIpAddress = localIpAddress;
                MinVideoPort = minPort;
                MaxVideoPort = maxPort;
            }

            logger_.Info("Video sources use [{0}], ports {1} to {2}.", localIpAddress, minPort, maxPort);
        }

        /// <summary>
        /// Throws InvalidOperationException when every port of the range is taken.
        /// </summary>
        public IVideoSource CreateVideoSource(string cameraEntity)
        {
            lock (bolt_)
            {
                // The port is chosen and the source stored under the same lock, so a concurrent
                // call sees this port as taken.
                var port = FindFreePort();
                if (port < 0)
                    throw new InvalidOperationException($"No free video port between {MinVideoPort} and {MaxVideoPort}.");

                string id;
                // Drawing until the id is not yet a key keeps the Add below from throwing on a
                // duplicate.
                do
                {
                    id = Miscellaneous.GenerateShortId();
                }
                while (videoSources_.ContainsKey(id));

                // The receiver and the source share the id, and the table key is the same id.
                var rtpReceiver = videoDomainLogicFactory_.CreateRtpReceiver(id,
                    new RtpReceiverConfig { LocalIpAddress = LocalIpAddress, Port = port });
                var videoSource = videoDomainLogicFactory_.CreateVideoSource(id, cameraEntity, rtpReceiver);
                videoSources_.Add(id, videoSource);

                logger_.Debug("Video source [{0}] for camera [{1}] on [{2}:{3}], {4} sources.", id, cameraEntity,
                    LocalIpAddress, port, videoSources_.Count);

                return videoSource;
            }
        }

        /// <summary>
        /// Stops and disposes the source; its port is free again.
        /// </summary>
        public void ReleaseVideoSink(string id)
        {
            IVideoSource videoSource;

            lock (bolt_)
            {
                // Only the removal happens under the lock; Dispose runs after it, so other callers
                // are not held while a source shuts down. An unknown or already released id only
                // logs a warning.
                if (!videoSources_.Remove(id, out videoSource))
                {
                    logger_.Warn("Video source [{0}] is unknown, nothing released.", id);
                    return;
                }
            }

            videoSource.Dispose();
            logger_.Debug("Video source [{0}] released, port {1} free.", id, videoSource.Port);
        }

        public void CleanUp()
        {
            IVideoSource[] videoSources;

            lock (bolt_)
            {
                // The snapshot is taken and the table cleared under the lock; the sources are then
                // disposed outside it.
                videoSources = videoSources_.Values.ToArray();
                videoSources_.Clear();
            }

            foreach (var videoSource in videoSources)
                videoSource.Dispose();

            logger_.Debug("{0} video sources released.", videoSources.Length);
        }

        private int FindFreePort()
        {
            // Ports of its own sources count as taken whether or not the system lists them as
            // listeners.
            var takenPorts = new HashSet<int>(videoSources_.Values.Select(x => x.Port));

            try
            {
                // UDP listeners of any process on the machine are added. If the list cannot be
                // read, only the ports of its own sources are excluded.
                takenPorts.UnionWith(IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners()
                    .Select(x => x.Port));
            }
            catch (NetworkInformationException ex)
            {
                logger_.Warn(ex, "Unable to list the UDP ports in use, checking own sources only.");
            }

            // The scan runs upwards from the minimum, so with own sources on 20000 and 20002 and
            // nothing else listening, 20001 is returned; -1 means the whole range is taken.
            for (var port = MinVideoPort; port <= MaxVideoPort; port++)
            {
                if (!takenPorts.Contains(port))
                    return port;
            }

            return -1;
        }
    }
}
