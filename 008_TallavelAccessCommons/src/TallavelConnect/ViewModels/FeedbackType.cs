namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    /// <summary>
    /// Enum with feedback types.
    /// </summary>
    public enum FeedbackType
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        None = 0,

        /// <summary>
        /// Account name feedback.
        /// </summary>
        AccountName = 1,

        /// <summary>
        /// Password feedback.
        /// </summary>
        Password = 2,

        /// <summary>
        /// Common feedback, e.g. result feedback.
        /// </summary>
        Common = 3,

        /// <summary>
        /// Server connection lost feedback.
        /// </summary>
        ServerConnectionLost = 4,

        /// <summary>
        /// Duplicate session found.
        /// </summary>
        DuplicateSession = 5,
    }
}
