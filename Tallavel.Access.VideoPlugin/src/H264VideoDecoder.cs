namespace Tallavel.Access.VideoPlugin
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using GarriTor;
    using GarriTor.Rtp;
    using H264Decoder;
    using Tallavel.Access.Logging;

    /// <summary>
    /// Listens on one UDP port for RTP, orders the packets in a jitter buffer, builds H.264
    /// frames and decodes them on its own task. Each picture goes out in a locked buffer; when
    /// all buffers are still locked by the controls, the picture is dropped.
    /// </summary>
    internal sealed class H264VideoDecoder : IVideoDecoder, IDisposable
    {
        /// <summary>
        /// The old server sends no media description, so the pictures get this size.
        /// </summary>
        private const int PictureWidth = 640;
        private const int PictureHeight = 480;
        private const int PictureBufferCount = 3;
        private const int TakeTimeoutMilliseconds = 100;

        /// <summary>
        /// Room for several frames of packets; the delay is how long a packet waits for missing
        /// earlier ones.
        /// </summary>
        private const int JitterBufferCapacity = 512;
        private static readonly TimeSpan JitterBufferDelay = TimeSpan.FromMilliseconds(50);

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly object bolt = new object();

        private UdpClient udpClient;
        private CancellationTokenSource cancellation;
        private volatile bool isVideoAvailable;
        private bool isDisposed;

        public event EventHandler VideoAvailabilityChanged;

        public event EventHandler<PictureDecodedEventArgs> PictureDecoded;

        public string Id { get; } = Miscellaneous.GenerateShortId();

        public bool IsActive
        {
            get
            {
                lock (bolt)
                {
                    return cancellation != null;
                }
            }
        }

        public bool IsVideoAvailable
        {
            get => isVideoAvailable;
            set => isVideoAvailable = value;
        }

        /// <summary>
        /// The stand-in decoder decodes in software whatever the rendering mode.
        /// </summary>
        public void Init(IPAddress localAddress, bool useSoftwareRendering = false)
        {
            lock (bolt)
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException(nameof(H264VideoDecoder));
                }

                isVideoAvailable = false;
                logger.Debug("Decoder '{0}': prepared for '{1}', software rendering '{2}'.", Id, localAddress, useSoftwareRendering);
            }
        }

        public void Start(IPEndPoint endPoint)
        {
            lock (bolt)
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException(nameof(H264VideoDecoder));
                }

                if (cancellation != null)
                {
                    return;
                }

                // Throws a SocketException when the port is taken; the caller tries the next one.
                udpClient = new UdpClient(endPoint);
                cancellation = new CancellationTokenSource();

                // Each start gets its own buffers, so a stopped run winding down touches nothing
                // of the next one.
                var client = udpClient;
                var token = cancellation.Token;
                var jitterBuffer = new SmartJitterBuffer<RtpFrame>(frame => frame.SequenceNumber, JitterBufferCapacity, JitterBufferDelay);
                Task.Run(() => ReceiveLoopAsync(client, jitterBuffer, token));
                Task.Factory.StartNew(() => DecodeLoop(jitterBuffer, token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                logger.Info("Decoder '{0}': listening on '{1}'.", Id, endPoint);
            }
        }

        public void Stop()
        {
            lock (bolt)
            {
                if (cancellation == null)
                {
                    return;
                }

                // The loops are not waited for: a picture handler may wait on the caller of Stop.
                // They end on the cancellation and the decoding loop frees its decoder.
                cancellation.Cancel();
                udpClient.Dispose();

                udpClient = null;
                cancellation = null;
                isVideoAvailable = false;

                logger.Info("Decoder '{0}': stopped.", Id);
            }
        }

        public void Dispose()
        {
            Stop();

            lock (bolt)
            {
                isDisposed = true;
            }
        }

        private Task ReceiveLoopAsync(UdpClient client, SmartJitterBuffer<RtpFrame> jitterBuffer, CancellationToken token)
        {
            return RtpUdpReceiver.ReceiveAsync(client, jitterBuffer, token,
                dropped => { },
                (oldSsrc, newSsrc) => logger.Info("Decoder '{0}': SSRC changed from '{1}' to '{2}', new stream.", Id, oldSsrc, newSsrc),
                ex => logger.Error(ex, "Decoder '{0}': receiving failed, no more video.", Id));
        }

        private void DecodeLoop(SmartJitterBuffer<RtpFrame> jitterBuffer, CancellationToken token)
        {
            using (var decoder = new Decoder(PictureWidth, PictureHeight))
            {
                var pictureBuffers = new MediaBuffer[PictureBufferCount];
                for (var i = 0; i < pictureBuffers.Length; i++)
                {
                    pictureBuffers[i] = new MediaBuffer(decoder.PictureSize);
                }

                var depacketizer = new H264Depacketizer((data, count) => DecodeAccessUnit(decoder, pictureBuffers, data, count, token));

                while (!token.IsCancellationRequested)
                {
                    if (!jitterBuffer.TryTake(out var frame, TakeTimeoutMilliseconds))
                    {
                        continue;
                    }

                    try
                    {
                        depacketizer.Push(frame);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Decoder '{0}': frame with packet '{1}' failed.", Id, frame.SequenceNumber);
                    }
                }
            }
        }

        private void DecodeAccessUnit(Decoder decoder, MediaBuffer[] pictureBuffers, byte[] data, int count, CancellationToken token)
        {
            if (!decoder.Decode(data, count) || token.IsCancellationRequested)
            {
                return;
            }

            MediaBuffer buffer = Array.Find(pictureBuffers, b => b.TryLock());
            if (buffer == null)
            {
                return;
            }

            decoder.CopyPicture(buffer.Array);
            buffer.Count = decoder.PictureSize;

            if (!isVideoAvailable)
            {
                isVideoAvailable = true;
                logger.Debug("Decoder '{0}': video available.", Id);
                VideoAvailabilityChanged?.Invoke(this, EventArgs.Empty);
            }

            var handler = PictureDecoded;
            if (handler == null)
            {
                buffer.TryUnlock();
                return;
            }

            handler(this, new PictureDecodedEventArgs(new PictureMediaBuffer(buffer, decoder.Width, decoder.Height)));
        }
    }
}
