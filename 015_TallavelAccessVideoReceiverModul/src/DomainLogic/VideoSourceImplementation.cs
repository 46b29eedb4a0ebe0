/*
 * Ties one RTP receiver and its decoder together as the video source of a camera, and tracks
 * whether video is showing. Start starts the receiver and then the decoder; Stop and Dispose stop
 * the decoder first and then the receiver, all under one lock. Decoded pictures arrive on the
 * decoder's task, set the availability flag and go to DisplayPictureRequested subscribers.
 * Availability has its own lock, and its event fires only when the value flips.
 */
using System;
using System.Net;
using GarriTor;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// Joins a receiver and its decoder under one Id. Video counts as available from the first
    /// decoded picture until Stop.
    /// </summary>
    internal sealed class VideoSourceImplementation : IVideoSource
    {
        private readonly object bolt_ = new object();
        /// <summary>
        /// Stop holds bolt_ while it waits for the decoder task, and that task sets availability. A
        /// separate lock is used there because taking bolt_ would deadlock.
        /// </summary>
        private readonly object availabilityBolt_ = new object();
        private readonly ILogger logger_;
        private readonly IRtpReceiver rtpReceiver_;
        private readonly IVideoDecoder videoDecoder_;
        private bool isVideoAvailable_;
        private bool isDisposed_;

        public VideoSourceImplementation(ILogger logger, string id, string cameraEntity, IRtpReceiver rtpReceiver)
        {
            logger_ = logger;
            Id = id;
            CameraEntity = cameraEntity;
            rtpReceiver_ = rtpReceiver;
            videoDecoder_ = new VideoDecoderImplementation(id, rtpReceiver.JitterBuffer, OnPictureDecoded, logger);
        }

        public event EventHandler<DisplayPictureRequestedEventArgs>? DisplayPictureRequested;

        public event EventHandler? VideoAvailabilityChanged;

        public string Id { get; }

        public string CameraEntity { get; }

        public bool IsRunning => rtpReceiver_.IsRunning;

        public IPAddress LocalIpAddress => rtpReceiver_.LocalIpAddress;

        public int Port => rtpReceiver_.Port;

        public bool IsVideoAvailable
        {
            get
            {
                lock (availabilityBolt_)
                    return isVideoAvailable_;
            }
        }

        public void Start(DecoderConfig decoderConfig)
        {
            lock (bolt_)
            {
                if (isDisposed_)
                    throw new ObjectDisposedException(nameof(VideoSourceImplementation));

                // A running receiver means the source has already started, so a second Start does
                // nothing.
                if (rtpReceiver_.IsRunning)
                    return;

                logger_.Info("Source [{0}]: starting for camera [{1}] on [{2}:{3}].", Id, CameraEntity, LocalIpAddress, Port);

                if (!rtpReceiver_.Start())
                {
                    logger_.Error("Source [{0}]: receiver did not start, camera [{1}] shows no video.", Id, CameraEntity);
                    // The decoder does not start without a receiver, so the source stays stopped.
                    return;
                }

                videoDecoder_.Start(decoderConfig);
            }
        }

        public void Stop()
        {
            lock (bolt_)
            {
                // The decoder stops first, so its loop no longer reads the jitter buffer that the
                // receiver's Stop then clears.
                videoDecoder_.Stop();
                rtpReceiver_.Stop();
            }

            // Availability is reset only after both parts have stopped, so no later picture can
            // set it back to true.
            SetVideoAvailable(false);
        }

        public void Dispose()
        {
            lock (bolt_)
            {
                // A second Dispose returns here without disposing the parts again.
                if (isDisposed_)
                    return;

                isDisposed_ = true;
                videoDecoder_.Dispose();
                rtpReceiver_.Dispose();
            }

            SetVideoAvailable(false);
        }

        /// <summary>
        /// Runs on the decoder's task. Without a display the buffer is unlocked here.
        /// </summary>
        private void OnPictureDecoded(PictureMediaBuffer picture)
        {
            SetVideoAvailable(true);

            // The local copy keeps the null check and the call on the same delegate, even if a
            // subscriber leaves in between.
            var handler = DisplayPictureRequested;
            if (handler == null)
            {
                // Without this unlock, the decoder's buffers would stay locked and every later
                // picture would be dropped.
                picture.Buffer.TryUnlock();
                return;
            }

            handler(this, new DisplayPictureRequestedEventArgs(picture));
        }

        private void SetVideoAvailable(bool isVideoAvailable)
        {
            lock (availabilityBolt_)
            {
                if (isVideoAvailable_ == isVideoAvailable)
                    return;

                isVideoAvailable_ = isVideoAvailable;
            }

            logger_.Debug("Source [{0}]: video available [{1}].", Id, isVideoAvailable);
            // The event fires outside the lock, once per change: two calls with true raise it
            // once.
            VideoAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
