namespace ObmeVia
{
    /// <summary>
    /// This interface provides the properties of pairing device.
    /// </summary>
    public interface IBluetoothDevice
    {
        /// <summary>
        /// Name of the pairing device.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Bluetooth Address of the pairing device.
        /// </summary>
        string BluetoothAddress { get; }
    }
}
