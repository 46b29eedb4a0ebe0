// Stand-in for the TaskbarIcon of Hardcodet.NotifyIcon.Wpf (not served by NuGet), written for this project from
// its callers: a plain element in the window that holds the tray icon image and reports balloon tips to the
// trace output; it puts no icon into the notification area.
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>Symbol shown with a balloon tip.</summary>
    public enum BalloonIcon
    {
        None,
        Info
    }

    /// <summary>Tray icon of a window; invisible in the window itself.</summary>
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register(nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon), new PropertyMetadata(null));

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>Image of the tray icon.</summary>
        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        /// <summary>Command run when the tray icon is double-clicked.</summary>
        public ICommand DoubleClickCommand
        {
            get => (ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>Shows a balloon tip with the given title, message and symbol.</summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            Trace.WriteLine($"[{symbol}] {title}: {message}", nameof(TaskbarIcon));
        }
    }
}
