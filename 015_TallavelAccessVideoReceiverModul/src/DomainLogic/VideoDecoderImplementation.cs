/*
 * Decodes the H.264 stream of one video source. A long-running task takes RTP packets from the
 * receiver's jitter buffer, reassembles them and decodes them into a pool of picture buffers.
 * Start creates the decoder and the buffers, primes the decoder with the parameter sets sent out
 * of band and starts the task; Stop cancels the task, waits for it and then disposes the decoder.
 * Each picture is copied into the first buffer that can be locked and handed to the callback,
 * which keeps the lock until it unlocks the buffer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarriTor;
using GarriTor.Rtp;
using H264Decoder;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// Takes the receiver's packets in order from the jitter buffer, builds frames and decodes
    /// them on its own task. Each picture goes out in a locked buffer; when all buffers are still
    /// locked by the display, the picture is dropped.
    /// </summary>
    internal sealed class VideoDecoderImplementation : IVideoDecoder
    {
        /// <summary>
        /// Picture size when the server's media description gives none.
        /// </summary>
        private const int DefaultWidth = 640;
        private const int DefaultHeight = 480;
        /// <summary>
        /// At most this many pictures can be locked at once; a picture decoded while all of them
        /// are locked is dropped.
        /// </summary>
        private const int PictureBufferCount = 3;
        /// <summary>
        /// Limits how long the loop waits for a packet, and so how late it notices cancellation.
        /// </summary>
        private const int TakeTimeoutMilliseconds = 100;

        /// <summary>
        /// The four-byte H.264 Annex B start code that goes in front of each parameter set.
        /// </summary>
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        private readonly object bolt_ = new object();
        private readonly ILogger logger_;
        private readonly SmartJitterBuffer<RtpFrame> jitterBuffer_;
        private readonly Action<PictureMediaBuffer> pictureDecoded_;
        private Decoder decoder_;
        private MediaBuffer[] pictureBuffers_;
        private CancellationTokenSource cancellation_;
        private Task decodeTask_;
        private bool isDisposed_;

        public VideoDecoderImplementation(string id, SmartJitterBuffer<RtpFrame> jitterBuffer,
            Action<PictureMediaBuffer> pictureDecoded, ILogger logger)
        {
            Id = id;
            jitterBuffer_ = jitterBuffer;
            pictureDecoded_ = pictureDecoded;
            logger_ = logger;
        }

        public string Id { get; }

        /// <summary>
        /// Does nothing while decoding runs; a new configuration needs Stop first.
        /// </summary>
        public void Start(DecoderConfig decoderConfig)
        {
            lock (bolt_)
            {
                if (isDisposed_)
                    throw new ObjectDisposedException(nameof(VideoDecoderImplementation));

                if (decodeTask_ != null)
                    return;

                // Each dimension falls back on its own when it is not positive: Width 0 with
                // Height 720 gives 640x720.
                var width = decoderConfig.Width > 0 ? decoderConfig.Width : DefaultWidth;
                var height = decoderConfig.Height > 0 ? decoderConfig.Height : DefaultHeight;

                logger_.Info("Decoder [{0}]: starting with {1}x{2}, profile [{3}], profile-level-id [{4}].",
                    Id, width, height, decoderConfig.Profile, decoderConfig.ProfileLevelId);

                decoder_ = new Decoder(width, height);
                // The buffers take their size from the new decoder's picture size, so they are
                // created after it.
                pictureBuffers_ = new MediaBuffer[PictureBufferCount];
                for (var i = 0; i < pictureBuffers_.Length; i++)
                    pictureBuffers_[i] = new MediaBuffer(decoder_.PictureSize);

                // Parameter sets sent out of band; the stream may repeat them in band.
                FeedParameterSet(decoderConfig.SequenceParameterSet, nameof(decoderConfig.SequenceParameterSet));
                // The sequence parameter set goes first because the picture parameter set refers
                // to it.
                FeedParameterSet(decoderConfig.PictureParameterSet, nameof(decoderConfig.PictureParameterSet));

                cancellation_ = new CancellationTokenSource();
                var token = cancellation_.Token;
                // LongRunning gives the blocking loop its own thread instead of holding a pool
                // thread.
                decodeTask_ = Task.Factory.StartNew(() => DecodeLoop(token), token,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        public void Stop()
        {
            lock (bolt_)
            {
                if (decodeTask_ == null)
                    return;

                cancellation_.Cancel();
                // Waiting before disposing the decoder means the loop no longer calls it.
                decodeTask_.Wait();
                cancellation_.Dispose();
                decoder_.Dispose();

                decodeTask_ = null;
                cancellation_ = null;
                decoder_ = null;

                logger_.Info("Decoder [{0}]: stopped.", Id);
            }
        }

        public void Dispose()
        {
            Stop();

            lock (bolt_)
                isDisposed_ = true;
        }

        private void FeedParameterSet(string? parameterSet, string name)
        {
            // A null or empty parameter set is skipped without logging.
            if (string.IsNullOrEmpty(parameterSet))
                return;

            byte[] nalUnit;
            try
            {
                nalUnit = Convert.FromBase64String(parameterSet);
            }
            catch (FormatException)
            {
                logger_.Warn("Decoder [{0}]: {1} [{2}] is not base64, ignored.", Id, name, parameterSet);
                return;
            }

            // A 20-byte NAL unit becomes 24 bytes: the start code, then the payload.
            var data = new byte[StartCode.Length + nalUnit.Length];
            StartCode.CopyTo(data, 0);
            nalUnit.CopyTo(data, StartCode.Length);
            decoder_.Decode(data, data.Length);
        }

        private void DecodeLoop(CancellationToken token)
        {
            // A new depacketizer for each run, so no partly built unit from an earlier run carries
            // over. It calls DecodeAccessUnit back on this task with the reassembled data.
            var depacketizer = new H264Depacketizer(DecodeAccessUnit);

            while (!token.IsCancellationRequested)
            {
                // When no packet arrives within 100 ms, the loop goes back to check the token.
                if (!jitterBuffer_.TryTake(out var frame, TakeTimeoutMilliseconds))
                    continue;

                try
                {
                    depacketizer.Push(frame);
                }
                catch (Exception ex)
                {
                    // A failing frame is logged and skipped, so one bad frame does not end
                    // decoding.
                    logger_.Error(ex, "Decoder [{0}]: frame with packet [{1}] failed.", Id, frame.SequenceNumber);
                }
            }
        }

        private void DecodeAccessUnit(byte[] data, int count)
        {
            // False means this data produced no picture, so nothing is sent.
            if (!decoder_.Decode(data, count))
                return;

            MediaBuffer buffer = null;
            foreach (var pictureBuffer in pictureBuffers_)
            {
                // TryLock claims a free buffer; a locked one is still held by whoever received it
                // earlier.
                if (pictureBuffer.TryLock())
                {
                    buffer = pictureBuffer;
                    break;
                }
            }

            if (buffer == null)
            {
                logger_.Trace("Decoder [{0}]: all picture buffers in use, picture dropped.", Id);
                return;
            }

            decoder_.CopyPicture(buffer.Array);
            buffer.Count = decoder_.PictureSize;
            // The buffer stays locked; whoever receives the picture must unlock it to return the
            // buffer to the pool.
            pictureDecoded_(new PictureMediaBuffer(buffer, decoder_.Width, decoder_.Height));
        }
    }
}
