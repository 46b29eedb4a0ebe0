 namespace ObmeVia {
    using System;
    using System.Linq;

    /// <summary>
    /// Class for RawButtonInputEventArgs
    /// </summary>
    public class RawButtonInputEventArgs : EventArgs
    {
         /// <summary>
        /// The Device ID from which the raw button data is obtained.
        /// </summary>        
        public int DeviceId { get; internal set; }    

        /// <summary>
        /// The Usage ID on which the event was triggered.
        /// </summary>
        public UInt16 Usage { get; internal set; }

        /// <summary>
        /// The Usage Page ID on which the event was triggered.
        /// </summary>
        public UInt16 UsagePage { get; internal set; }

        /// <summary>
        /// To Check whether event was a key pressed
        /// True-KeyPressed
        /// False-KeyReleased
        /// </summary>
        public bool? Value { get; internal set; }
    }
 }
