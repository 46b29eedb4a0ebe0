namespace ObmeVia 
{
    /// <summary>
    /// Bluetooth device structure which contains
    /// device name and bluetooth address
    /// </summary>
    internal struct BluetoothDevice : IBluetoothDevice
    {
        /// <summary>
        /// Device name of the bluetooth device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Bluetooth address of the device
        /// </summary>
        public string BluetoothAddress { get; set; }
    }
}
