namespace Tallavel.Access.Commons.Journal.Views
{
    /// <summary>
    /// Enum for selection of journal text modes.
    /// </summary>
    public enum JournalTextModeFilter
    {
        /// <summary>
        /// All.
        /// </summary>
        None = 0,

        /// <summary>
        /// Incoming.
        /// </summary>
        Incoming = 1,

        /// <summary>
        /// Outgoing.
        /// </summary>
        Outgoing = 2,
    }

    /// <summary>
    /// Enum for selection of journal voice modes.
    /// </summary>
    public enum JournalVoiceModeFilter
    {
        /// <summary>
        /// All.
        /// </summary>
        None = 0,

        /// <summary>
        /// Recognized.
        /// </summary>
        Recognized = 1,

        /// <summary>
        /// Unrecognized.
        /// </summary>
        Unrecognized = 2,

        /// <summary>
        /// Acknowledged.
        /// </summary>
        Acknowledged = 3,
    }
}
