namespace Tallavel.Access.BusinessLogic.VideoStreamHandling
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using Tallavel.Access.Logging;
    using Tallavel.Access.VideoPlugin;

    /// <summary>
    /// Live video stream item.
    /// </summary>
    public class LiveStream
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IPAddress streamIpAddress;

        /// <summary>
        /// Set only by the decoder event and cleared by Stop and by the IsBlocked setter.
        /// </summary>
        private bool isVideoAvailable; // false per default

        private bool isBlocked;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveStream"/> class.
        /// </summary>
        /// <param name="streamGuid">The stream unique identifier.</param>
        /// <param name="systemId">The system id the stream comes from.</param>
        /// <param name="entity">The entity of the live stream.</param>
        /// <param name="address">The IP address of the video stream</param>
        /// <param name="videoDecoder">A video decoder instance.</param>
        /// <exception cref="System.ArgumentNullException">videoDecoder</exception>
        public LiveStream(Guid streamGuid, int systemId, string entity, IPAddress address, IVideoDecoder videoDecoder)
        {
            Id = streamGuid;
            SystemId = systemId;
            Entity = entity;
            VideoDecoder = videoDecoder ?? throw new ArgumentNullException(nameof(videoDecoder));
            // Identifies the stream by source rather than by Id. SystemId 2 and entity "door3"
            // give "2_door3".
            Key = $"{SystemId}_{Entity}";
            streamIpAddress = address;

            VideoDecoder.VideoAvailabilityChanged += VideoDecoder_VideoAvailabilityChanged;
        }

        /// <summary>
        /// Occurs when [video availability changed].
        /// </summary>
        public event EventHandler VideoAvailabilityChanged;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the server identifier.
        /// </summary>
        public int SystemId { get; }

        /// <summary>
        /// Gets the entity.
        /// </summary>        
        public string Entity { get; }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the video decoder.
        /// </summary>
        public IVideoDecoder VideoDecoder { get; private set; }

        /// <summary>
        /// Gets the Port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is video available.
        /// </summary>
        public bool IsVideoAvailable => isVideoAvailable;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is cancelling.
        /// </summary>
        public bool IsCancelling { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is video access blocked.
        /// </summary>
        public bool IsBlocked
        {
            get => isBlocked;
            set
            {
                isBlocked = value;
                // Clears availability on every assignment, including unblocking. Video shows again
                // only after the next decoder availability event.
                isVideoAvailable = false; // No video in a blocked call. Box shows static image.
            }
        }

        /// <summary>
        /// Gets or sets the call videos.
        /// </summary>
        public int CallVideos { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how often the stream is referenced.
        /// Counter is increased when other clients try to access the same stream.
        /// </summary>
        public int Counter { get; set; } = 1;

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
            // Starting an active decoder is a no-op, so repeated Start calls keep the current
            // port.
            if (VideoDecoder.IsActive)
            {
                return;
            }

            var tries = 0;
            var isStarted = false;
            do
            {
                try
                {
                    // Init is repeated on each attempt, because a failed Start may leave the
                    // decoder half set up.
                    VideoDecoder.Init(streamIpAddress);
                    var endpoint = new IPEndPoint(streamIpAddress, Port);
                    VideoDecoder.Start(endpoint);
                    isStarted = true;
                }
                catch (SocketException)
                {
                    // A taken port moves the stream up by 2. Starting at 5000, the attempts use
                    // 5000, 5002 and 5004. Three failures end the loop without an exception, and
                    // exceptions other than SocketException propagate.
                    Port = Port + 2;
                }

                if (isStarted)
                {
                    break;
                }
            }
            while (++tries < 3);

            logger.Debug("LiveStream '{0}' with port '{1}' has now started.", Id, Port);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            if (VideoDecoder != null && VideoDecoder.IsActive)
            {
                VideoDecoder.Stop();
            }

            logger.Debug("LiveStream '{0}' with port '{1}' is stopping.", Id, Port);
            isVideoAvailable = false;
            // Raised even when the decoder was already inactive, so listeners always learn that
            // video is gone.
            OnVideoAvailabilityChanged();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Detached first, so events from the old decoder no longer reach this stream once it
            // is dropped.
            VideoDecoder.VideoAvailabilityChanged -= VideoDecoder_VideoAvailabilityChanged;
            try
            {
                VideoDecoder.Stop();
            }
            catch (NullReferenceException)
            {
            }

            // After this, only Stop checks for a missing decoder.
            VideoDecoder = null;
        }

        /// <summary>
        /// Called when [video availability changed].
        /// </summary>
        protected virtual void OnVideoAvailabilityChanged()
        {
            VideoAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private void VideoDecoder_VideoAvailabilityChanged(object sender, EventArgs e)
        {
            // The decoder event's details are not inspected, and any event means video is
            // available. Because the IsBlocked setter clears availability, the first event after
            // blocking still sets it again.
            if (isVideoAvailable && isBlocked)
            {
                return;
            }

            logger.Debug("LiveStream '{0}' with port '{1}' has now video available.", Id, Port);
            isVideoAvailable = true;
            OnVideoAvailabilityChanged();
        }
    }
}
