/*
 * Flag bits for kernel32 SetThreadExecutionState, declared in NativeMethods; members are combined
 * with bitwise OR.
 */
using System;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    [Flags]
    internal enum EXECUTION_STATE : uint
    {
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001,

        ES_AWAYMODE_REQUIRED = 0x00000040,
    }
}
