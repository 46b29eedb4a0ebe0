using System.Drawing;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Settings of the Asht application type (desk client: tray, task bar and widget).
    /// </summary>
    public class AshtSettings
    {
        public bool CloseToTray { get; set; } = false;

        public bool HideFromTaskBar { get; set; } = false;

        public bool StartMinimized { get; set; } = false;

        /// <summary>
        /// Switch to the widget when a call starts.
        /// </summary>
        public bool UseWidget { get; set; } = false;

        public Size WidgetSize { get; set; } = new Size(268, 300);

        /// <summary>
        /// Where the window was when it first switched to the widget; empty until then.
        /// </summary>
        public Point FirstSwitchLocation { get; set; } = Point.Empty;

        /// <summary>
        /// Takes the desk client options of the old application file over. Its widget size is the
        /// text "width, height"; text that does not read as two numbers keeps the current size.
        /// </summary>
        internal void Update(LegacySettings.LegacyApplicationSettings value)
        {
            CloseToTray = value.CloseToTray;
            HideFromTaskBar = value.HideFromTaskBar;
            StartMinimized = value.StartMinimized;
            UseWidget = value.UseWidget;

            var parts = (value.WidgetSize ?? string.Empty).Split(',');
            if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out var width) && int.TryParse(parts[1].Trim(), out var height))
            {
                WidgetSize = new Size(width, height);
            }
        }
    }
}
