namespace ObmeVia
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class for BluetoothPairingListEventArgs
    /// </summary>
    public class BluetoothPairingListEventArgs : EventArgs
    {
        /// <summary>
        /// Device id on which the paired list was invoked.
        /// </summary>
        public int DeviceId { get; internal set; }

        /// <summary>
        /// List of devices available to pair
        /// </summary>
        public List<IBluetoothDevice> AvailableDevices { get; internal set; }
    }
}
