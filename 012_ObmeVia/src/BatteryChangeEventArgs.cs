namespace ObmeVia
{
    using System;

    /// <summary>
    /// Class for BatteryChangeEventArgs
    /// </summary>
    public class BatteryChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Current battery level in percentage   
        /// </summary>   
        public int LevelInPercent { get; internal set; }

        /// <summary>
        /// Flag that indicates if battery is charging
        /// </summary>
        public bool Charging { get; internal set; }

        /// <summary>
        /// Flag that indicates if battery is low
        /// </summary>
        public bool BatteryLow { get; internal set; }
    }
}
