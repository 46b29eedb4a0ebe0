/*
 * Declares the Win32 SetThreadExecutionState import and its flag values, which ask Windows to keep
 * the system or display awake for the calling thread. With ES_CONTINUOUS, a request stays in force
 * until the next call changes it.
 */
using System;
using System.Runtime.InteropServices;

namespace Tallavel.Access.ClientShared.Controller.ScreenSaverController
{
  [Flags]
  enum EXECUTION_STATE : uint
  {
    ES_AWAYMODE_REQUIRED = 0x00000040,
    ES_CONTINUOUS = 0x80000000,
    ES_DISPLAY_REQUIRED = 0x00000002,
    ES_SYSTEM_REQUIRED = 0x00000001
  }

  static class NativeMethods 
  {
    [DllImport("kernel32.dll")]
    internal static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
  }
}
