namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings
{
    /// <summary>
    /// A log-on account of the old application file.
    /// </summary>
    public class LegacyAccount
    {
        public string User { get; set; }

        /// <summary>
        /// The server's address as text.
        /// </summary>
        public string Server { get; set; }

        public string ClearPassword { get; set; }
    }
}
