namespace Tallavel.Access.VideoPlugin
{
    using System.Collections.Generic;
    using Tallavel.Access.Logging;

    /// <summary>
    /// Keeps every decoder it hands out until it is released, so that all can be stopped at once.
    /// </summary>
    internal sealed class DecoderFactory : IDecoderFactory
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly object bolt = new object();
        private readonly List<H264VideoDecoder> decoders = new List<H264VideoDecoder>();

        public IVideoDecoder CreateNewDecoder()
        {
            var decoder = new H264VideoDecoder();

            lock (bolt)
            {
                decoders.Add(decoder);
            }

            logger.Debug("Decoder '{0}' created.", decoder.Id);
            return decoder;
        }

        /// <summary>
        /// A decoder this factory did not hand out, or released already, is left alone.
        /// </summary>
        public void ReleaseDecoder(IVideoDecoder decoder)
        {
            var ownDecoder = decoder as H264VideoDecoder;

            lock (bolt)
            {
                if (ownDecoder == null || !decoders.Remove(ownDecoder))
                {
                    return;
                }
            }

            ownDecoder.Dispose();
            logger.Debug("Decoder '{0}' released.", ownDecoder.Id);
        }

        public void ReleaseAllDecoder()
        {
            H264VideoDecoder[] released;

            lock (bolt)
            {
                released = decoders.ToArray();
                decoders.Clear();
            }

            foreach (var decoder in released)
            {
                decoder.Dispose();
            }

            logger.Debug("{0} decoders released.", released.Length);
        }
    }
}
