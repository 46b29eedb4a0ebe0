// Stand-in for the TaskbarIcon of Hardcodet.NotifyIcon.Wpf (not served by NuGet), written for this project from
// its callers: an element in the window, itself invisible there, that on Windows owns a Windows Forms NotifyIcon in
// the notification area: it shows the .ico resource behind IconSource, runs DoubleClickCommand on a double-click,
// opens the element's ContextMenu on a right-click, shows the balloon tips, and leaves the notification area when
// its window closes or the application exits. Elsewhere it puts no icon anywhere and reports balloon tips to the
// trace output.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>Symbol shown with a balloon tip (the values of Windows Forms' ToolTipIcon).</summary>
    public enum BalloonIcon
    {
        None,
        Info
    }

    /// <summary>Tray icon of a window; invisible in the window itself.</summary>
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon), new PropertyMetadata(null, OnIconSourceChanged));

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register(nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon), new PropertyMetadata(null));

        private System.Windows.Forms.NotifyIcon notifyIcon_;

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
            if (!OperatingSystem.IsWindows())
                return;

            notifyIcon_ = new System.Windows.Forms.NotifyIcon();
            notifyIcon_.MouseDoubleClick += (_, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left && DoubleClickCommand?.CanExecute(null) == true)
                    DoubleClickCommand.Execute(null);
            };
            notifyIcon_.MouseClick += (_, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
                    OpenContextMenu();
            };
            Loaded += (_, _) => Window.GetWindow(this).Closed += (_, _) => RemoveIcon();
            Dispatcher.ShutdownStarted += (_, _) => RemoveIcon();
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
            if (notifyIcon_ == null)
                Trace.WriteLine($"[{symbol}] {title}: {message}", nameof(TaskbarIcon));
            else
                notifyIcon_.ShowBalloonTip(10000, title, message, (System.Windows.Forms.ToolTipIcon)symbol);
        }

        /// <summary>Reads the .ico resource behind the image's pack URI into the notification-area icon.</summary>
        private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifyIcon = ((TaskbarIcon)d).notifyIcon_;
            if (notifyIcon == null || e.NewValue == null)
                return;

            var resource = Application.GetResourceStream(new Uri(e.NewValue.ToString(), UriKind.RelativeOrAbsolute));
            notifyIcon.Icon = new System.Drawing.Icon(resource.Stream);
            notifyIcon.Visible = true;
        }

        /// <summary>Takes the icon out of the notification area; from then on the element acts as it does elsewhere.</summary>
        private void RemoveIcon()
        {
            notifyIcon_?.Dispose();
            notifyIcon_ = null;
        }

        /// <summary>
        /// Opens the menu at the mouse, bound to the element's data context (no element places it, so it inherits
        /// none). Its window is brought to the foreground, as a notification-area menu must be, so that a click
        /// elsewhere closes it.
        /// </summary>
        private void OpenContextMenu()
        {
            ContextMenu.DataContext = DataContext;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            SetForegroundWindow(((HwndSource)PresentationSource.FromVisual(ContextMenu)).Handle);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
