namespace Tallavel.Access.VideoPlugin.Controls
{
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using GarriTor;

    /// <summary>
    /// Shows the pictures of the decoder it is given. A new decoder, or none, clears the picture.
    /// </summary>
    public class VideoControl : Image
    {
        public static readonly DependencyProperty VideoDecoderProperty =
            DependencyProperty.Register(
                nameof(VideoDecoder),
                typeof(IVideoDecoder),
                typeof(VideoControl),
                new UIPropertyMetadata(null, OnVideoDecoderChanged));

        /// <summary>
        /// Set while a picture waits for the UI thread; pictures arriving meanwhile are dropped.
        /// </summary>
        private int isPicturePending;
        private WriteableBitmap bitmap;

        public VideoControl()
        {
            Id = Miscellaneous.GenerateShortId();

            // Video pixels stay sharp when the control is resized.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        }

        /// <summary>
        /// Gets the identifier telling controls apart.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets or sets the decoder whose pictures are shown.
        /// </summary>
        public IVideoDecoder VideoDecoder
        {
            get => (IVideoDecoder)GetValue(VideoDecoderProperty);
            set => SetValue(VideoDecoderProperty, value);
        }

        private static void OnVideoDecoderChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (VideoControl)source;

            if (e.OldValue is IVideoDecoder oldDecoder)
            {
                oldDecoder.PictureDecoded -= control.OnPictureDecoded;
            }

            control.Source = null;
            control.bitmap = null;

            if (e.NewValue is IVideoDecoder newDecoder)
            {
                newDecoder.PictureDecoded += control.OnPictureDecoded;
            }
        }

        /// <summary>
        /// Runs on the decoding thread; the copy is done on the UI thread.
        /// </summary>
        private void OnPictureDecoded(object sender, PictureDecodedEventArgs e)
        {
            var picture = e.Picture;

            if (Interlocked.CompareExchange(ref isPicturePending, 1, 0) != 0)
            {
                picture.Buffer.TryUnlock();
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // A picture of a decoder that was taken away meanwhile is not shown.
                    if (ReferenceEquals(sender, VideoDecoder))
                    {
                        ShowPicture(picture);
                    }
                }
                finally
                {
                    picture.Buffer.TryUnlock();
                    Interlocked.Exchange(ref isPicturePending, 0);
                }
            });
        }

        private void ShowPicture(PictureMediaBuffer picture)
        {
            if (bitmap == null || bitmap.PixelWidth != picture.Width || bitmap.PixelHeight != picture.Height)
            {
                bitmap = new WriteableBitmap(picture.Width, picture.Height, 96.0, 96.0, PixelFormats.Bgr24, null);
                Source = bitmap;
            }

            bitmap.Lock();
            try
            {
                Marshal.Copy(picture.Buffer.Array, 0, bitmap.BackBuffer, picture.Buffer.Count);
                bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            }
            finally
            {
                bitmap.Unlock();
            }
        }
    }
}
