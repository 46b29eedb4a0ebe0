namespace Tallavel.Access.VideoPlugin
{
    /// <summary>
    /// Hands out the video decoders and keeps them until they are released.
    /// </summary>
    public interface IDecoderFactory
    {
        IVideoDecoder CreateNewDecoder();

        /// <summary>
        /// Stops the decoder and frees its port and buffers.
        /// </summary>
        void ReleaseDecoder(IVideoDecoder decoder);

        /// <summary>
        /// Releases every decoder handed out.
        /// </summary>
        void ReleaseAllDecoder();
    }
}
