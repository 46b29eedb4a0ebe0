/*
 * Declares the kernel32 SetThreadExecutionState import, using EXECUTION_STATE for both the flags
 * and the returned state.
 */
using System.Runtime.InteropServices;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    internal static class NativeMethods
    {
        #region DllImport

        [DllImport("kernel32.dll")]
        internal static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        #endregion
    }
}
