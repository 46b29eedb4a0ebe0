/*
 * Wakes the display through Win32. It posts WM_SYSCOMMAND with SC_MONITORPOWER and -1, the
 * power-on value, to a window found by FindWindow. It then simulates a small relative mouse
 * movement down and back up, so the system sees input. A failed post is only logged, and the mouse
 * movement still runs.
 */
using Tallavel.Access.Logging;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tallavel.Access.BusinessLogic
{
    public static partial class NativeMethods
    {
        private const int WindowsMessageSystemCommand = 0x112;
        private const int SystemCommandMonitorPower = 0xF170;
        private const int PowerUpDisplay = -1;
        private const int MouseMovedEvent = 0x0001;
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, UIntPtr dwExtraInfo);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wparam, IntPtr lparam);

        public static void ActivateDisplay()
        {

            // With both filters null, any top-level window matches, and its handle becomes the
            // target of the posted message.
            IntPtr handle = FindWindow(null, null);

            logger.Info("Stopping screen saver/monitor off...");

            // turn monitor on
            if(!PostMessage(handle, WindowsMessageSystemCommand, new IntPtr(SystemCommandMonitorPower), new IntPtr(PowerUpDisplay)))
            {
                // GetLastWin32Error holds PostMessage's error because that import sets
                // SetLastError = true.
                Win32Exception e = new Win32Exception(Marshal.GetLastWin32Error());
                logger.WarnException("Unable the send the message to the windows message queue.", e);
            }
            mouse_event(MouseMovedEvent, 0, 2, 0, UIntPtr.Zero);

            // The pointer moves 2 units down, pauses 50 ms, then moves 2 back, ending where it
            // began.
            Thread.Sleep(50);

            mouse_event(MouseMovedEvent, 0, -2, 0, UIntPtr.Zero);
        }
    }
}
