namespace GarriTor
{
    /// <summary>
    /// A decoded picture: Bgr24 pixels, 3 bytes per pixel, rows without padding, in Buffer.
    /// </summary>
    public sealed class PictureMediaBuffer
    {
        public PictureMediaBuffer(MediaBuffer buffer, int width, int height)
        {
            Buffer = buffer;
            Width = width;
            Height = height;
        }

        public MediaBuffer Buffer { get; }

        public int Width { get; }

        public int Height { get; }
    }
}
