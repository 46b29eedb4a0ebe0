/*
 * Keeps one reference-counted live video stream for each system and camera entity, keyed
 * "systemId_entity". On first use it creates a decoder, picks a free UDP port and sends a start
 * request. It tears these down when Counter falls to zero, which happens only once cancels match
 * the requests that raised it. Events from the data and interactivity services block, unblock,
 * restart or stop existing streams: camera state changes, online status, call offers and stop
 * acknowledgements. Every availability change is re-raised through
 * LiveStreamVideoAvailabilityChanged, and most dictionary work runs under one shared lock.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;
using Tallavel.Access.Logging;
using Tallavel.Access.VideoPlugin;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.BusinessLogic.VideoStreamHandling
{
    internal class VideoStreamHandler : IVideoStreamHandler
    {
        /// <summary>
        /// Capacity of usedPortCache, the number of recently picked or rejected ports that the port
        /// scan remembers and skips.
        /// </summary>
        private const int MAX_CACHED_PORTS = 36;
        /// <summary>
        /// The scan covers even ports from 20000 up to 39998, since PORT_RANGE_END itself is
        /// excluded.
        /// </summary>
        private const int PORT_RANGE_START = 20000;
        private const int PORT_RANGE_END = 40000;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance of this handler serializes on the same lock object.
        /// </summary>
        private static readonly object currentLiveStreamsLock = new object();

        /// <summary>
        /// Although this is a ConcurrentDictionary, check-then-read steps are still wrapped in
        /// currentLiveStreamsLock so that the pair stays consistent.
        /// </summary>
        private readonly ConcurrentDictionary<string, LiveStream> currentLiveStreams = new ConcurrentDictionary<string, LiveStream>();
        private readonly CircularBuffer<int> usedPortCache = new CircularBuffer<int>(MAX_CACHED_PORTS);
        private readonly IVideoService videoService;

        private readonly IDecoderFactory decoderFactory;

        /// <summary>
        /// Only videoService is kept. The subscription and interactivity services are used just to
        /// attach the event handlers below.
        /// </summary>
        public VideoStreamHandler(IBusinessHandlerFactory businessHandlerFactory, IDataServiceFactory dataServiceFactory, IDecoderFactory decoderFactory)
        {
            this.decoderFactory = decoderFactory;
            this.videoService = dataServiceFactory.CreateVideoService();

            ISubscriptionService subscriptionService = dataServiceFactory.CreateSubscriptionService();
            IHandlerInteractivityService interactivityService = businessHandlerFactory.CreateHandlerInteractivityService();

            interactivityService.CameraViewModelStatusUpdated += InteractivityService_CameraViewModelStatusUpdated;
            interactivityService.CameraOnlineStatusUpdated += InteractivityService_CameraOnlineStatusUpdated;

            this.videoService.RequestStreamStopAnswered += VideoService_RequestStreamStopAnswered;
            subscriptionService.CameraStatePointChanged += SubscriptionService_CameraStatePointChanged;
        }

        public event ItemEventHandler<LiveStream> LiveStreamVideoAvailabilityChanged;

        /// <summary>
        /// Returns an existing stream, adding a user, or builds, registers and starts a new one;
        /// callStream also counts the caller in CallVideos.
        /// </summary>
        public LiveStream RequestVideoStream(int systemId, string cameraEntity, bool callStream)
        {
            lock (currentLiveStreamsLock)
            {
                // Build key
                string key = $"{systemId}_{cameraEntity}";
                logger.Trace("Requesting stream for '{0}', call stream '{1}'", key, callStream);

                LiveStream stream;

                // A stream that is being cancelled is not reused, and the code falls through to
                // build a fresh one.
                if (currentLiveStreams.ContainsKey(key) && !currentLiveStreams[key].IsCancelling)
                {
                    stream = currentLiveStreams[key];
                    logger.Debug("Stream already exists, increasing stream counter for camera {0}", cameraEntity);

                    // Counter counts every user of the stream. CancelVideoStream decrements it and
                    // tears the stream down at zero.
                    stream.Counter++;
                    if (callStream)
                    {
                        // Video streams are probably needed for more than one video control.
                        // In case of an incoming call this avoids them to be canceled while the first control calls.
                        if (stream.CallVideos < 2)
                        {
                            // Capped at 2 on increase, so a third call request still leaves
                            // CallVideos at 2.
                            stream.CallVideos++;
                        }

                        logger.Debug("Increasing CallVideos to '{0}'", stream.CallVideos);
                        // Only the move of CallVideos to 1 resends the start request. The resend
                        // reuses the stream's Id and Port and marks its decoder as having no
                        // video.
                        if (stream.CallVideos == 1)
                        {
                            // Previous pictures have been stopped and a new call was initiated directly after that.
                            // Therefore the old pictures should be displayed until new ones arrive.
                            if (stream.VideoDecoder != null)
                            {
                                stream.VideoDecoder.IsVideoAvailable = false;
                            }

                            logger.Trace("Resending stream start request.");
                            this.videoService.RequestStreamStart(systemId, cameraEntity, stream.Id, stream.Port);
                        }
                    }

                    return stream;
                }
                // Create the decoder
                var newDecoder = this.decoderFactory.CreateNewDecoder();

                // The decoder is initialised on the local endpoint address of the video service's
                // user, with software rendering taken from the command-line options.
                bool useSoftwareRendering = CommandLineOptions.Instance.EnableSoftwareRendering;
                newDecoder.Init(this.videoService.AccessUser.LocalEndPoint.Address, useSoftwareRendering);

                // No such stream is available - create one
                stream = new LiveStream(Guid.NewGuid(), systemId, cameraEntity, this.videoService.AccessUser.LocalEndPoint.Address, newDecoder)
                {
                    Port = GerFreeVideoPort(),
                };
                // Registered before starting, so later port scans and this handler's event lookups
                // already see the stream. Its Port may be 0 when the scan found no free port.
                currentLiveStreams.TryAdd(stream.Key, stream);

                stream.VideoAvailabilityChanged += LiveStream_VideoAvailabilityChanged;

                logger.Info("Requesting stream start: Id {0}, Entity {1}, Port {2} .", stream.Id, cameraEntity, stream.Port);

                // A systemId of int.MaxValue gives a registered stream that is never started,
                // sends no request and gets no CallVideos increment. CancelVideoStream also skips
                // the stop request and decoder release for it.
                if (systemId == int.MaxValue)
                {
                    return stream;
                }

                stream.Start();

                // Reception is started before the start request is sent.
                bool result = this.videoService.RequestStreamStart(systemId, cameraEntity, stream.Id, stream.Port);

                if (callStream)
                {
                    stream.CallVideos++;
                }

                // On a failed request the stream is removed and stopped, but it is still returned
                // to the caller.
                if (!result)
                {
                    currentLiveStreams.TryRemove(key, out LiveStream dummy);
                    stream.Stop();
                }

                return stream;
            }
        }

        /// <summary>
        /// Returns an existing stream, even a cancelling one, without changing Counter. Only when
        /// the key is unknown does it fall through to a non-call RequestVideoStream.
        /// </summary>
        public LiveStream GetLiveStream(int systemId, string cameraEntity)
        {
            lock (currentLiveStreamsLock)
            {
                var key = $"{systemId}_{cameraEntity}";
                if (this.currentLiveStreams.ContainsKey(key))
                {
                    logger.Debug("Get stream '{0}'", key);
                    return this.currentLiveStreams[key];
                }
            }

            return RequestVideoStream(systemId, cameraEntity, false);
        }

        /// <summary>
        /// Returns false only when no stream exists for the key, and true both when a user is
        /// merely released and when the stream is torn down. With Counter at 2, the first cancel
        /// leaves 1 and returns early; the second reaches 0 and runs the full teardown.
        /// </summary>
        public bool CancelVideoStream(int systemId, string cameraEntity, out LiveStream videoStream, bool callStream = false)
        {
            lock (currentLiveStreamsLock)
            {
                string key = $"{systemId}_{cameraEntity}";

                logger.Trace("Cancel request for stream '{0}', call stream '{1}'", key, callStream);

                if (!currentLiveStreams.ContainsKey(key))
                {
                    videoStream = null;
                    return false;
                }

                videoStream = currentLiveStreams[key];

                // Mirrors the increment in RequestVideoStream, so the caller must pass the same
                // callStream flag it requested with.
                if (callStream)
                {
                    videoStream.CallVideos--;
                }

                videoStream.Counter--;

                if (videoStream.Counter > 0)
                {
                    logger.Trace("Still a connected video control remaining.");
                    return true;
                }

                logger.Info("Stop request for stream '{0}' ({1} at {2}).", videoStream.Id, videoStream.Entity, videoStream.Port);

                // No one should listen on this event anymore
                videoStream.VideoAvailabilityChanged -= LiveStream_VideoAvailabilityChanged;

                // Inform the status service, that cancellation has begun (no reactions on any VideoAvailabilityChanged events)
                videoStream.IsCancelling = true;

                // Stop the video reception, so that no picture display could occur between request and confirmation
                videoStream.Stop();

                if (systemId != int.MaxValue)
                {
                    // Unsubscribe stream on xml server
                    this.videoService.RequestStreamStop(systemId, cameraEntity, videoStream.Id);

                    // Release decoder and delete stream
                    this.decoderFactory.ReleaseDecoder(videoStream.VideoDecoder);
                }

                // The stream's own handler was detached above, so the final availability event is
                // raised directly instead of through the stream.
                videoStream.Reset();

                // Inform about the picture availability change to make sure all listeners see the update.
                OnLiveStreamVideoAvailabilityChanged(videoStream);

                // Removal by the stream's Key comes last, while the lock is still held.
                currentLiveStreams.TryRemove(videoStream.Key, out LiveStream dummy);

                return true;
            }
        }

        /// <summary>
        /// Each stream is cancelled once, with its user count first set to one, so every stream
        /// is torn down.
        /// </summary>
        public void StopAndCancelAllLiveStreams()
        {
            logger.Info("Discarding all remaining streams.");
            // ToArray takes a snapshot because CancelVideoStream removes entries during the loop.
            // The loop itself runs outside the lock, and each cancel takes the lock separately.
            foreach (var currentStream in currentLiveStreams.Values.ToArray())
            {
                currentStream.Counter = 1;
                // Forcing Counter to 1 makes this single cancel reach zero. Passing callStream
                // when CallVideos is positive also decrements CallVideos once.
                CancelVideoStream(currentStream.SystemId, currentStream.Entity, out LiveStream _, currentStream.CallVideos > 0);
            }

            currentLiveStreams.Clear();
            this.decoderFactory.ReleaseAllDecoder();
        }

        /// <summary>
        /// Unlike StopAndCancelAllLiveStreams, this sends no stop requests, stops no streams and
        /// raises no events. It only forgets the streams and releases the decoders through the
        /// factory.
        /// </summary>
        public void Reset()
        {
            lock (currentLiveStreamsLock)
            {
                logger.Trace("Cleanup of internals.");

                currentLiveStreams.Clear();
                decoderFactory.ReleaseAllDecoder();
            }
        }

        protected virtual void OnLiveStreamVideoAvailabilityChanged(LiveStream videoStream)
        {
            logger.Debug("Stream '{0}' video availability has changed '{1}'", videoStream.Key, videoStream.IsVideoAvailable);
            LiveStreamVideoAvailabilityChanged?.Invoke(this, videoStream);
        }

        /// <summary>
        /// Excludes the ports of active UDP listeners, the ports in usedPortCache and the ports
        /// held by current streams, then probes each remaining even port. A port that receives data
        /// or cannot be bound is cached and skipped, and the first quiet one is cached and
        /// returned. For example, with 20000 in use by a listener and data arriving on 20002, the
        /// scan returns 20004 if it binds and stays quiet. The result is 0 when no port in the
        /// range qualifies.
        /// </summary>
        private int GerFreeVideoPort()
        {
            var usedPorts = IPGlobalProperties.GetIPGlobalProperties()
                                              .GetActiveUdpListeners()
                                              .Select(p => p.Port)
                                              .ToList();

            usedPorts.AddRange(usedPortCache.Buffer);

            // add already used ports of decoders
            usedPorts.AddRange(currentLiveStreams.Values.Select(ls => ls.Port));

            int freePort = 0;

            for (int portToCheck = PORT_RANGE_START; portToCheck < PORT_RANGE_END; portToCheck += 2)
            {
                if (usedPorts.Contains(portToCheck))
                {
                    continue;
                }

                // Each probe can block for up to 100 ms, so a long run of busy ports slows stream
                // creation.
                if (!CheckPortForData(portToCheck))
                {
                    usedPortCache.Add(portToCheck);
                    continue;
                }

                freePort = portToCheck;
                usedPortCache.Add(freePort);
                break;
            }

            logger.Trace("Detected free port '{0}', total used ports '{1}'", freePort, usedPorts.Count);
            return freePort;
        }

        /// <summary>
        /// Acts only on streams still registered, found by their Guid. A stream stopped by the
        /// VideoCallOffered handler stays registered and is marked blocked here. A stream already
        /// removed by CancelVideoStream is ignored.
        /// </summary>
        private void VideoService_RequestStreamStopAnswered(object sender, StreamResponseEventArgs e)
        {
            lock (currentLiveStreamsLock)
            {
                logger.Debug("Stream cancellation {0} was acknowledged {1}", e.StreamGuid, e.Result);

                var targetStream = currentLiveStreams.Values.FirstOrDefault(ls => ls.Id.Equals(e.StreamGuid));
                if (targetStream == null)
                {
                    return;
                }

                targetStream.IsBlocked = true;
                if (targetStream.VideoDecoder != null)
                {
                    targetStream.VideoDecoder.IsVideoAvailable = false;
                }

                // No more data will be sent, so disable the beginning display after the next keyframe
                OnLiveStreamVideoAvailabilityChanged(targetStream);
            }
        }

        /// <summary>
        /// Forwards a stream's own availability event. Only streams attached in RequestVideoStream
        /// and not yet detached in CancelVideoStream reach this handler.
        /// </summary>
        private void LiveStream_VideoAvailabilityChanged(object sender, EventArgs e)
        {
            LiveStream videoStream = sender as LiveStream;

            if (videoStream == null)
            {
                return;
            }

            OnLiveStreamVideoAvailabilityChanged(videoStream);
        }

        /// <summary>
        /// The lookup runs under the lock, but the state changes below run outside it.
        /// </summary>
        private void SubscriptionService_CameraStatePointChanged(object sender, DataPlugin.Entities.EventArgs<StatePointDto<ServerCameraStatus>> e)
        {
            LiveStream stream;

            lock (currentLiveStreamsLock)
            {
                var key = $"{e.Content.SystemId}_{e.Content.Entity}";

                if (!currentLiveStreams.ContainsKey(key))
                {
                    // we do not care for video streams we do not handle
                    logger.Warn("No stream with key '{0}' available.", key);
                    return;
                }

                logger.Debug("Updating existing stream with camera status.");
                stream = currentLiveStreams[key];
            }

            // Any status other than Ready blocks the stream and reports its video as unavailable.
            if (e.Content.Value != ServerCameraStatus.Ready)
            {
                stream.IsBlocked = true;
                if (stream.VideoDecoder != null)
                {
                    stream.VideoDecoder.IsVideoAvailable = false;
                }
                OnLiveStreamVideoAvailabilityChanged(stream);
                return;
            }

            // Ready acts only on a blocked stream, so repeated Ready notifications do not resend
            // start.
            if (!stream.IsBlocked)
            {
                return;
            }

            stream.IsBlocked = false;
            // This pause holds the thread that raised the event before start is re-sent with the
            // same Id and Port.
            Thread.Sleep(100);
            logger.Info("Rerequesting stream start: Id {0}, Entity {1}, Port {2} .", stream.Id, stream.Entity, stream.Port);
            this.videoService.RequestStreamStart(stream.SystemId, stream.Entity, stream.Id, stream.Port);
            
            // Demonstrate to the user that the unblocking has occurred.
            if (stream.VideoDecoder != null)
            {
                stream.VideoDecoder.IsVideoAvailable = false;
            }
        }

        /// <summary>
        /// Only VideoCallOffered matters here. The stop request is sent, but the stream stays
        /// registered with its counters unchanged, so the stop acknowledgement later marks it
        /// blocked in VideoService_RequestStreamStopAnswered.
        /// </summary>
        private void InteractivityService_CameraViewModelStatusUpdated(object sender, CameraViewModelStatusUpdatedEventArgs e)
        {
            if (e.Status != CameraViewModelStatus.VideoCallOffered)
            {
                return;
            }

            LiveStream stream;

            lock (currentLiveStreamsLock)
            {
                var key = $"{e.SystemId}_{e.Entity}";

                if (!currentLiveStreams.ContainsKey(key))
                {
                    // we do not care for video streams we do not handle
                    logger.Warn("No stream with key '{0}' available.", key);
                    return;
                }

                logger.Debug("Updating existing stream with camera status.");
                stream = currentLiveStreams[key];
            }

            logger.Info("Stopping stream '{0}_{1}' as transfer of the video call has been completed.", stream.SystemId, stream.Entity);
            this.videoService.RequestStreamStop(stream.SystemId, stream.Entity, stream.Id);
        }

        private void InteractivityService_CameraOnlineStatusUpdated(object sender, CameraOnlineStatusUpdatedEventArgs e)
        {
            // Every "presence" in the event key is replaced by "camera" to form the stream key.
            // The dictionary is read here without currentLiveStreamsLock.
            string key = e.Key.Replace("presence", "camera");

            if (!currentLiveStreams.ContainsKey(key))
            {
                logger.Trace("No stream with key '{0}' available.", key);
                return;
            }

            LiveStream stream = currentLiveStreams[key];

            // Going online resends start with the same Id and Port and clears IsBlocked, but
            // raises no availability event. Going offline blocks the stream and does raise one.
            if (e.IsOnline)
            {
                logger.Debug("Camera '{0}' is now ONLINE and observed.", e.Key);

                // Camera is now online, restart observation
                this.videoService.RequestStreamStart(stream.SystemId, stream.Entity, stream.Id, stream.Port);

                if (stream.VideoDecoder != null)
                {
                    stream.VideoDecoder.IsVideoAvailable = false;
                }

                stream.IsBlocked = false;
                return;
            }

            if (!e.IsOnline)
            {
                logger.Debug("Camera '{0}' is now OFFLINE and observed.", e.Key);

                stream.IsBlocked = true;
                if (stream.VideoDecoder != null)
                {
                    stream.VideoDecoder.IsVideoAvailable = false;
                }

                OnLiveStreamVideoAvailabilityChanged(stream);
            }
        }

        /// <summary>
        /// Checks the UDP port for data.
        /// </summary>
        /// <param name="udpPortToCheck">The UDP port to check.</param>
        /// <returns><c>true</c> if no data was found otherwise <c>false</c>.</returns>
        private bool CheckPortForData(int udpPortToCheck)
        {
            var timeout = TimeSpan.FromMilliseconds(100);
            // Binding takes the port for the duration of the check. If binding fails, the port
            // is reported as not usable.
            UdpClient udpClient;
            try
            {
                udpClient = new UdpClient(udpPortToCheck);
            }
            catch (SocketException ex)
            {
                logger.Warn(ex, "Unable to bind this port");
                return false;
            }

            using (udpClient)
            {
                // Waits up to 100 ms for one datagram. Data arriving, or a receive that fails,
                // marks the port as in use.
                IAsyncResult asyncResult = udpClient.BeginReceive(null, null);
                asyncResult.AsyncWaitHandle.WaitOne(timeout);
                if (asyncResult.IsCompleted)
                {
                    try
                    {
                        IPEndPoint remoteEp = null;
                        udpClient.EndReceive(asyncResult, ref remoteEp);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "Unable to receive data on this port");
                        return false;
                    }

                    // data was already available
                    return false;
                }

                // No datagram arrived within the timeout, so the port counts as free. Disposing
                // the client releases it for the stream.
                return true;
            }
        }
    }
}
