/*
 * Holds application-level options as settable properties with defaults, including the account list
 * and widget size.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    using System.Collections.ObjectModel;
    using System.Drawing;

    public class ApplicationSettings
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

        /// <summary>
        /// Defaults to the de-DE culture name, which a fresh instance keeps until something assigns
        /// another string.
        /// </summary>
        public string Language { get; set; } = "de-DE";
        
        public string Theme { get; set; } = "Tallavel Connect Dark Skin";

        public bool DisplayDirectDial { get; set; }

        /// <summary>
        /// Starts empty; Settings calls Init once from its constructor to add the first account.
        /// </summary>
        public Collection<Account> Accounts { get; set; } = new Collection<Account>();

        /// <summary>
        /// Defaults to 268 wide by 300 high.
        /// </summary>
        public Size WidgetSize { get; set; } = new Size(268, 300);

        /// <summary>
        /// Appends without checking existing entries, so each call adds one more account with
        /// IsAccess5 and Master set.
        /// </summary>
        public void Init() 
            => Accounts.Add(new Account { IsAccess5 = true, Master = true });
    }
}
