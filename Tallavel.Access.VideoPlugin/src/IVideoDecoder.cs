namespace Tallavel.Access.VideoPlugin
{
    using System;
    using System.Net;

    /// <summary>
    /// Receives one camera's H.264 video over RTP on a UDP port and decodes it into pictures for
    /// the video controls.
    /// </summary>
    public interface IVideoDecoder
    {
        /// <summary>
        /// Raised by the first picture after start, and again by the first picture after
        /// <see cref="IsVideoAvailable"/> was set to false. Not raised when video ends.
        /// </summary>
        event EventHandler VideoAvailabilityChanged;

        /// <summary>
        /// Raised on the decoding thread for each picture. The picture's buffer is locked: the
        /// receiver unlocks it once the pixels are copied.
        /// </summary>
        event EventHandler<PictureDecodedEventArgs> PictureDecoded;

        /// <summary>
        /// Gets a value indicating whether the decoder listens for video.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets or sets a value indicating whether pictures arrived. Set to false to be told by
        /// <see cref="VideoAvailabilityChanged"/> when pictures arrive again.
        /// </summary>
        bool IsVideoAvailable { get; set; }

        /// <summary>
        /// Prepares the decoder for the local address the video is sent to.
        /// </summary>
        void Init(IPAddress localAddress, bool useSoftwareRendering = false);

        /// <summary>
        /// Listens on the end point. Throws a <see cref="System.Net.Sockets.SocketException"/>
        /// when the port is taken. Does nothing while active.
        /// </summary>
        void Start(IPEndPoint endPoint);

        /// <summary>
        /// Stops listening and decoding.
        /// </summary>
        void Stop();
    }
}
