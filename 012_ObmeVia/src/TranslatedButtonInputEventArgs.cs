namespace ObmeVia
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class for TranslatedButtonInputEventArgs
    /// </summary>
    public class TranslatedButtonInputEventArgs : EventArgs
    {
        /// <summary>
        /// The Device ID from which the translated button data is obtained.
        /// </summary>        
        public int DeviceId { get; internal set; }              

        /// <summary>
        /// The Button ID on which the event was triggered.
        /// </summary>
        public ButtonId ButtonId { get; internal set; }

        /// <summary>
        /// To Check whether event was a key pressed
        /// True-KeyPressed
        /// False-KeyReleased
        /// </summary>
        public bool? Value { get; internal set; }
    }
}
