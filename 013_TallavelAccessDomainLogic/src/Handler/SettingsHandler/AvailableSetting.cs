namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler
{
    /// <summary>
    /// A settings area; each is kept in the file "&lt;Name&gt;Settings.cson". The names after the
    /// first of a value are those the settings pages use for the same area.
    /// </summary>
    public enum AvailableSetting
    {
        Application = 0,
        ApplicationSettings = Application,
        Operator = Application,

        /// <summary>
        /// Concierge (ASC) only.
        /// </summary>
        Asc = 1,
        AccessSettings = Asc,

        /// <summary>
        /// Desk client (ASHT) only.
        /// </summary>
        Asht = 2,
        AshtSettings = Asht,

        Audio = 3,
        AudioSettings = Audio,

        Telephony = 4,

        User = 5,

        Video = 6,
        VideoSettings = Video
    }
}
