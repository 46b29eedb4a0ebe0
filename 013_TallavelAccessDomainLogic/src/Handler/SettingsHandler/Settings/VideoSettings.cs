namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Camera observation and scan settings.
    /// </summary>
    public class VideoSettings
    {
        /// <summary>
        /// Seconds a camera stays on screen during a scan.
        /// </summary>
        public int ScanChangeInterval { get; set; } = 5;

        public bool LiveModeFavoritesOnly { get; set; }

        public ScanMode ScanMode { get; set; } = ScanMode.AllCameras;

        /// <summary>
        /// Seconds after a snapshot before the next one may be taken.
        /// </summary>
        public int SnapshotBlockTime { get; set; } = 5;

        public bool UseCustomSortInLiveMode { get; set; }

        public bool UseCustomSortInScanMode { get; set; }

        /// <summary>
        /// Takes the old video file over; its two concierge options go to AscSettings.
        /// </summary>
        internal void Update(LegacySettings.LegacyVideoSettings value)
        {
            ScanChangeInterval = value.ScanChangeInterval;
            LiveModeFavoritesOnly = value.LiveModeFavoritesOnly;
            ScanMode = value.ScanMode;
            SnapshotBlockTime = value.SnapshotBlockTime;
            UseCustomSortInLiveMode = value.UseCustomSortInLiveMode;
            UseCustomSortInScanMode = value.UseCustomSortInScanMode;
        }
    }
}
