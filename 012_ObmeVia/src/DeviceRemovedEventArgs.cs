 /*
  * Event data carrying the device that was detached from the system.
  */
 namespace ObmeVia {
    using System;

    public class DeviceRemovedEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }
 }
