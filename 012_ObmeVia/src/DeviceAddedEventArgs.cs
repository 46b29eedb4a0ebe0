 /*
  * Event data carrying the device that was attached to the system.
  */
 namespace ObmeVia {
    using System;


    public class DeviceAddedEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }
 }
