using System.Collections.ObjectModel;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings
{
    /// <summary>
    /// The old "ApplicationSettings.json", read once when the first start finds no settings of
    /// this version; its values go to ApplicationSettings, AscSettings and AshtSettings.
    /// </summary>
    public class LegacyApplicationSettings
    {
        public bool AutoLogin { get; set; }

        public bool SaveLogin { get; set; }

        public bool StartWithWindows { get; set; }

        public bool AlwaysOnTop { get; set; }

        public bool CloseImmediately { get; set; }

        public bool EnableFavorites { get; set; }

        public bool UseWidget { get; set; }

        public bool SuspendScreensaver { get; set; }

        public bool CloseToTray { get; set; }

        public bool HideFromTaskBar { get; set; }

        public bool StartMinimized { get; set; }

        public bool AutoHide { get; set; }

        public string Language { get; set; } = "de-DE";

        public string Theme { get; set; } = "Tallavel Connect Dark Skin";

        public bool DisplayDirectDial { get; set; }

        public Collection<LegacyAccount> Accounts { get; set; } = new Collection<LegacyAccount>();

        /// <summary>
        /// The old files hold the widget size as the text "width, height".
        /// </summary>
        public string WidgetSize { get; set; }
    }
}
