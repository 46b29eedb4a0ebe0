/*
 * A WPF Image that shows frames raised by an IVideoSource. Setting VideoSource moves the
 * DisplayPictureRequested subscription from the old source to the new one and clears the picture.
 * Frames arrive on the source's thread, and a ManualResetEvent lets only one frame wait on the
 * dispatcher at a time; frames that arrive meanwhile are unlocked and dropped. On the UI thread
 * the frame bytes are copied into a reused Bgr24 WriteableBitmap, which is rebuilt only when
 * Source was cleared or the frame size changes.
 */
using Ninject;
using Ninject.Extensions.Logging;
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using GarriTor;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Tallavel.Access.VideoReceiverModule.Controls
{
    public class TallavelVideoDisplay : Image
    {
        /// <summary>
        /// Signaled means no frame is queued on the dispatcher; it starts signaled so the first
        /// frame is accepted.
        /// </summary>
        private readonly ManualResetEvent displayResetEvent_ = new ManualResetEvent(true);
        private readonly ILogger logger_;
        /// <summary>
        /// 96 is the WPF device-independent default; the constructor replaces both values with the
        /// element's reported DPI, cut to a whole number.
        /// </summary>
        private double dpiX_ = 96.0;
        private double dpiY_ = 96.0;
        private WriteableBitmap displayedBitmap_;
        private DateTime lastLogTime_;

        public TallavelVideoDisplay()
        {
            // Assigned before the design-mode check, so Id exists even in the designer, where
            // logger_ stays null and the null-conditional log calls do nothing.
            Id = Miscellaneous.GenerateShortId();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            logger_ = LoggerProvider.Kernel.Get<ILoggerFactory>()
                .GetCurrentClassLogger();

            if(LicenseManager.UsageMode == LicenseUsageMode.Runtime)
                logger_?.Info("Id [{0}]: creating 'TallavelVideoControl' instance", Id);

            // Nearest-neighbour scaling and aliased edges keep video pixels sharp instead of
            // smoothed when the image is stretched.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
            dpiX_ = (int)dpiScale.PixelsPerInchX;
            dpiY_ = (int)dpiScale.PixelsPerInchY;
        }

        private void TallavelVideoDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeHelper.GetDpi(this);
            Loaded -= TallavelVideoDisplay_Loaded;
        }

        public string Id { get; }

        public IVideoSource VideoSource
        {
            get => (IVideoSource)GetValue(VideoSourceProperty);
            set => SetValue(VideoSourceProperty, value);
        }

        public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register(nameof(VideoSource),
               typeof(IVideoSource),
               typeof(TallavelVideoDisplay),
               new UIPropertyMetadata(null, VideoSourcePropertyChangedHandler));

        /// <summary>
        /// Clearing Source here makes CheckDisplayBitmapChangeRequired return true, so the first
        /// frame from the new source always builds a fresh bitmap.
        /// </summary>
        private static void VideoSourcePropertyChangedHandler(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var newVideoSource = e.NewValue as IVideoSource;
            var oldVideoSource = e.OldValue as IVideoSource;

            if (source is not TallavelVideoDisplay display)
                throw new ArgumentNullException(nameof(source));

            var logger = LoggerProvider.Kernel.Get<ILoggerFactory>()
                .GetCurrentClassLogger();

            if (oldVideoSource != null 
                && !Equals(oldVideoSource, newVideoSource))
            {
                oldVideoSource.DisplayPictureRequested -= display.OnDisplayPictureRequested;

                logger?.Info("Id [{0}]: removing decoder [{1}] ", display.Id, oldVideoSource.Id);
            }

            logger?.Info("Id [{0}]: Removing source and clearing image", display.Id);

            display.Source = null;

            if (newVideoSource != null)
                newVideoSource.DisplayPictureRequested += display.OnDisplayPictureRequested;
        }

        /// <summary>
        /// Runs on whichever thread raises the event. WaitOne(1) waits at most 1 ms for the
        /// previous frame to finish; if it has not, this frame's buffer is unlocked and the frame
        /// skipped.
        /// </summary>
        private void OnDisplayPictureRequested(object sender, DisplayPictureRequestedEventArgs eventArgs)
        {
            var picture = eventArgs.PictureMediaBuffer;

            if (!displayResetEvent_.WaitOne(1))
            {
                picture.Buffer.TryUnlock();

                return;
            }

            // Reset before queuing so later frames are dropped until the UI thread finishes; the
            // finally sets the event again even if AssignNextPicture throws.
            displayResetEvent_.Reset();

            Dispatcher.InvokeAsync(() =>
             {
                 try
                 {
                     AssignNextPicture(picture);
                 }
                 finally
                 {
                     displayResetEvent_.Set();
                 }
             });

            // Trace is written only when the Seconds component of the elapsed time is above 15,
            // which keeps per-frame logging sparse.
            var timeSpanSinceLastLog = DateTime.Now - lastLogTime_;

            if (timeSpanSinceLastLog.Seconds <= 15)
                return;

            lastLogTime_ = DateTime.Now;

            if (sender is IVideoSource source)
                logger_?.Trace("TallavelVideoDisplay -> Id [{0}]: video image received from video source [{1}].",
                   Id, source.Id);
            else
                logger_?.Trace("TallavelVideoDisplay -> Id [{0}]: video image received.", Id);
        }

        /// <summary>
        /// Runs on the UI thread. Buffer.Count bytes are copied from the start of the array into
        /// the back buffer, so the data must already be Bgr24 rows and fit it: a 640x480 frame
        /// needs 640*3*480 = 921,600 bytes.
        /// </summary>
        private void AssignNextPicture(PictureMediaBuffer frame)
        {
            if (CheckDisplayBitmapChangeRequired(frame))
            {
                logger_?.Trace("TallavelVideoDisplay -> Id [{0}]: creating new bitmap and assigning it to source.", Id);

                displayedBitmap_ = new WriteableBitmap(frame.Width,
                    frame.Height,
                    dpiX_,
                    dpiY_,
                    PixelFormats.Bgr24,
                    null);

                Source = displayedBitmap_;
            }

            try
            {
                // The back buffer may be written only while locked; the finally marks the area
                // dirty and unlocks, so the bitmap is left unlocked even if the copy fails.
                displayedBitmap_.Lock();

                Marshal.Copy(frame
                    .Buffer
                    .Array, 0, displayedBitmap_.BackBuffer, frame.Buffer.Count);

                frame.Buffer.TryUnlock();
            }
            finally
            {
                MakeRectDirty(displayedBitmap_);

                displayedBitmap_.Unlock();
            }
        }

        /// <summary>
        /// The whole bitmap is marked dirty because every frame replaces all pixels.
        /// </summary>
        private void MakeRectDirty(WriteableBitmap bitmap)
        {
            bitmap.AddDirtyRect(new Int32Rect(0,
                0,
                bitmap.PixelWidth,
                bitmap.PixelHeight));
        }

        /// <summary>
        /// True when the display was cleared by a source change, when no bitmap exists yet, or when
        /// the frame's width or height differs from the bitmap's.
        /// </summary>
        private bool CheckDisplayBitmapChangeRequired(PictureMediaBuffer frame)
        {
            if (Source == null)
                return true;

            if (displayedBitmap_ == null)
                return true;

            return displayedBitmap_.PixelHeight != frame.Height
                || displayedBitmap_.PixelWidth != frame.Width;
        }
    }
}
