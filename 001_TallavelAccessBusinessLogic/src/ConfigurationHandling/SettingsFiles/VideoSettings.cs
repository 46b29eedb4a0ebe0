/*
 * Holds video display options; ScanChangeInterval and SnapshotBlockTime start at 5, while ScanMode
 * starts at its enum's zero value.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    public class VideoSettings
    {
        public int ScanChangeInterval { get; set; } = 5;

        /// <summary>
        /// All switches start false, so favorites filtering and custom sorting are off by default.
        /// </summary>
        public bool HideHomeObservation { get; set; }

        public bool ShowHomeFavoritesOnly { get; set; }

        public bool LiveModeFavoritesOnly { get; set; }

        public ScanMode ScanMode { get; set; }

        public int SnapshotBlockTime { get; set; } = 5;

        public bool UseCustomSortInLiveMode { get; set; }

        public bool UseCustomSortInScanMode { get; set; }
    }
}
