namespace Tallavel.Access.Commons.SystemFunctions.ViewModels
{
    /// <summary>
    /// Enum for redirect target modes.
    /// </summary>
    public enum RedirectionTargetMode
    {
        /// <summary>
        /// Internal redirection target mode.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// External redirection target mode.
        /// </summary>
        External = 1,

        /// <summary>
        /// Voicemail redirection target mode.
        /// </summary>
        VoiceMail = 2,
    }
}
