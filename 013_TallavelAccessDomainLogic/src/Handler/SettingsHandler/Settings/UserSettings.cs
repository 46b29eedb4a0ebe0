namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Settings of the signed-in user.
    /// </summary>
    public class UserSettings
    {
        public bool StartWithFavorites { get; set; }
    }
}
