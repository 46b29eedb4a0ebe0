/*
 * A UserControl wrapping a VideoDisplay element, whose Id it exposes, and exposing a VideoSource
 * dependency property with no change callback. The CLR setter subscribes weakly to the source's
 * VideoAvailabilityChanged and raises IsVideoAvailableChanged; availability events raised off the
 * UI thread are re-posted to the dispatcher first. Dispose removes the weak handler on the UI
 * thread.
 */
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.VideoReceiverModule.Controls
{
    public partial class VideoDisplayControl : UserControl, IDisposable
    {
        public static readonly DependencyProperty VideoSourceProperty =
           DependencyProperty.Register(nameof(VideoSource),
              typeof(IVideoSource),
              typeof(VideoDisplayControl),
              new UIPropertyMetadata(null, null));

        private bool isDisposed_;

        public VideoDisplayControl()
        {
            InitializeComponent();
        }

        public event EventHandler IsVideoAvailableChanged;

        public string Id => VideoDisplay.Id;

        public IVideoSource VideoSource
        {
            get => (IVideoSource)GetValue(VideoSourceProperty);
            // This logic runs only through the CLR setter; values set by a binding or SetValue
            // skip the subscription and the event.
            set
            {
                SetValue(VideoSourceProperty, value);

                if (value != null)
                    WeakEventManager<IVideoSource, EventArgs>.AddHandler(value, "VideoAvailabilityChanged",
                        VideoSource_VideoAvailabilityChanged);

                OnIsVideoAvailableChanged();
            }
        }

        /// <summary>
        /// False when no source is set.
        /// </summary>
        public bool IsVideoAvailable => VideoSource is { IsVideoAvailable: true };

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated calls do nothing; Dispatcher.Invoke blocks until the UI thread
        /// has removed the handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed_)
                return;

            if (disposing && VideoSource != null)
                Dispatcher.Invoke(
                    () => WeakEventManager<IVideoSource, EventArgs>.RemoveHandler(VideoSource,
                        "VideoAvailabilityChanged",
                        VideoSource_VideoAvailabilityChanged));

            isDisposed_ = true;
        }

        protected virtual void OnIsVideoAvailableChanged()
        {
            IsVideoAvailableChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// When called off the UI thread it queues itself with the same arguments, so
        /// IsVideoAvailableChanged is always raised on the UI thread.
        /// </summary>
        private void VideoSource_VideoAvailabilityChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnIsVideoAvailableChanged();
                return;
            }

            Dispatcher.BeginInvoke(new EventHandler(VideoSource_VideoAvailabilityChanged),
                sender,
                e);
        }
    }
}
