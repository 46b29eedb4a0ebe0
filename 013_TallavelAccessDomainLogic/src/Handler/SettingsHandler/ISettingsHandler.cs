using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler
{
    /// <summary>
    /// The local settings files (one "*Settings.cson" per area in the local data folder), loaded
    /// into and saved from the shared settings objects. Initialize must run before Load and Save.
    /// </summary>
    public interface ISettingsHandler : IBaseHandler
    {
        AppCommons AppCommons { get; }

        ApplicationSettings ApplicationSettings { get; }

        AscSettings AscSettings { get; }

        AshtSettings AshtSettings { get; }

        AudioSettings AudioSettings { get; }

        TelephonySettings TelephonySettings { get; }

        UserSettings UserSettings { get; }

        VideoSettings VideoSettings { get; }

        /// <summary>
        /// Loads every area; the first start takes the values of old "*Settings.json" files over.
        /// </summary>
        void Load();

        void Load(AvailableSetting setting);

        void Save();

        void Save(AvailableSetting setting);
    }
}
