namespace ObmeVia
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class for ButtonConfigurationEventArgs
    /// </summary>
    public class ButtonConfigurationEventArgs : EventArgs
    {
        /// <summary>
        /// The Device ID from which the button event is obtained.
        /// </summary>
        public int DeviceId { get; internal set; }    

        /// <summary>
        /// Key value of the Configurable Button.
        /// </summary>
        public int ButtonTypekey { get; internal set; }

        /// <summary>
        /// Event type of the button.
        /// 0- None
        /// 1- Click
        /// 2- Double Click
        /// 3- Long Click
        /// 4- Key Press
        /// 5- Key Release
        /// </summary>
        public int ButtonEventTypeKey { get; set; }
    }
}
