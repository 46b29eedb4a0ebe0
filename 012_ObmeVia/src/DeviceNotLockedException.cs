using System;

namespace ObmeVia
{
    /// <summary>
    /// DeviceNotLockedException exception is thrown when application tries to unlock
    /// device which was already unlocked or when application tries to 
    /// Telephony non-MSOC device.
    /// </summary>
    public class DeviceNotLockedException : System.Exception
    {
        /// <summary>
        /// Constructor to initialize with the user message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public DeviceNotLockedException(string message) : base(message)
        {
        }
    }

}
