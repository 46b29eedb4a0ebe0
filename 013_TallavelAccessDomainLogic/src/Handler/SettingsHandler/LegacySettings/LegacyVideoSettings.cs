using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings
{
    /// <summary>
    /// The old "VideoSettings.json"; its values go to VideoSettings and, for the concierge,
    /// AscSettings.
    /// </summary>
    public class LegacyVideoSettings
    {
        public int ScanChangeInterval { get; set; } = 5;

        public bool HideHomeObservation { get; set; }

        public bool ShowHomeFavoritesOnly { get; set; }

        public bool LiveModeFavoritesOnly { get; set; }

        public ScanMode ScanMode { get; set; }

        public int SnapshotBlockTime { get; set; } = 5;

        public bool UseCustomSortInLiveMode { get; set; }

        public bool UseCustomSortInScanMode { get; set; }
    }
}
