namespace ObmeVia
{
    using System.Linq;

    /// <summary>
    /// To check the device event is from SDK level or device action
    /// </summary>
    internal class TranslatedEvents
    {
        /// <summary>
        /// flag to identify whether action triggered from SDK or device.
        /// </summary>
        internal static bool IsTranslatedStatus { get; set; }
    }
}
