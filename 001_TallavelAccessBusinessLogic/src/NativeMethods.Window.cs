using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Tallavel.Access.BusinessLogic
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// ShowWindow command: shows the window in its most recent size and position without
        /// activating it.
        /// </summary>
        private const int ShowNoActivate = 4;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Restores a minimized window without taking the focus from the application the user is
        /// working in. A window without a handle yet is left alone.
        /// </summary>
        public static void RestoreNoActivate(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }

            ShowWindow(handle, ShowNoActivate);
        }
    }
}
