// A stand-in for a native H.264 decoder library, written for this project from its callers
// (015 VideoDecoderImplementation). It decodes nothing: for every access unit that holds a coded
// slice, once a sequence and a picture parameter set were seen, it hands on one blank Bgr24 picture.
using System;

namespace H264Decoder
{
    /// <summary>
    /// Takes H.264 access units in Annex B form (NAL units behind 00 00 01 or 00 00 00 01 start
    /// codes) and gives Bgr24 pictures of the size it was opened with.
    /// </summary>
    public sealed class Decoder : IDisposable
    {
        private bool hasSequenceParameterSet_;
        private bool hasPictureParameterSet_;
        private bool isPictureReady_;
        private bool isDisposed_;

        public Decoder(int width, int height)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0)
                throw new ArgumentOutOfRangeException(nameof(height));

            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Bytes of one Bgr24 picture.
        /// </summary>
        public int PictureSize => Width * Height * 3;

        /// <summary>
        /// True when the access unit gave a picture, to be fetched with CopyPicture.
        /// </summary>
        public bool Decode(byte[] data, int count)
        {
            if (isDisposed_)
                throw new ObjectDisposedException(nameof(Decoder));

            var hasSlice = false;
            var index = 0;

            while ((index = NextNalUnit(data, index, count)) >= 0)
            {
                switch (data[index] & 0x1F)
                {
                    case 1:
                    case 5:
                        hasSlice = true;
                        break;
                    case 7:
                        hasSequenceParameterSet_ = true;
                        break;
                    case 8:
                        hasPictureParameterSet_ = true;
                        break;
                }
            }

            isPictureReady_ = hasSlice && hasSequenceParameterSet_ && hasPictureParameterSet_;
            return isPictureReady_;
        }

        /// <summary>
        /// Writes the last decoded picture into destination, PictureSize bytes.
        /// </summary>
        public void CopyPicture(byte[] destination)
        {
            if (isDisposed_)
                throw new ObjectDisposedException(nameof(Decoder));
            if (!isPictureReady_)
                throw new InvalidOperationException("No picture decoded.");

            Array.Clear(destination, 0, PictureSize);
        }

        public void Dispose()
        {
            isDisposed_ = true;
        }

        /// <summary>
        /// Index of the NAL header behind the next start code at or after from, or -1.
        /// </summary>
        private static int NextNalUnit(byte[] data, int from, int count)
        {
            for (var i = from; i + 3 < count; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                    return i + 3;
            }

            return -1;
        }
    }
}
