namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Settings of the Asc application type.
    /// </summary>
    public class AscSettings
    {
        /// <summary>
        ///     Gets or sets a value indicating whether [display direct dial].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [display direct dial]; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayDirectDial { get; set; } = false;

        /// <summary>
        ///     Gets or sets a value indicating whether [automatically start porters camera].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [automatically start porters camera]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoStartPortersCamera { get; set; } = false;

        /// <summary>
        ///     Gets or sets a value indicating whether [enable door video forwarding].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [enable door video forwarding]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableDoorVideoForwarding { get; set; } = false;

        /// <summary>
        ///     Gets or sets a value indicating whether [hide home observation by default].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [hide home observation by default]; otherwise, <c>false</c>.
        /// </value>
        public bool HideHomeObservation { get; set; } = true;

        /// <summary>
        ///     Gets or sets a value indicating whether [enable concierge camera].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [enable concierge camera]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableConciergeCamera { get; set; } = false;

        /// <summary>
        ///     Gets or sets a value indicating whether [show home favorites only].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show home favorites only]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowHomeFavoritesOnly { get; set; } = false;

        /// <summary>
        /// Only the direct-dial flag comes from the old application file. All other Asc options
        /// keep their current values.
        /// </summary>
        internal void Update(LegacySettings.LegacyApplicationSettings value)
        {
            DisplayDirectDial = value.DisplayDirectDial;
        }

        /// <summary>
        /// The old video file carried these two Asc options. The handler calls this only when
        /// running as Asc, right after VideoSettings takes over the same file.
        /// </summary>
        internal void Update(LegacySettings.LegacyVideoSettings value)
        {
            HideHomeObservation = value.HideHomeObservation;
            ShowHomeFavoritesOnly = value.ShowHomeFavoritesOnly;
        }
    }
}
