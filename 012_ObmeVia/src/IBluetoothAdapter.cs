using System.Collections.Generic;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the method to manage bluetooth connectivity.
    /// </summary>
    public interface IBluetoothAdapter
    {
        /// <summary>
        /// Set device into pairing mode then connect to it.
        /// </summary>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ConnectDevice();

        /// <summary>
        /// Set to connect the device to a specified paired device address.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth Address.</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ConnectDevice(string bluetoothAddress);

        /// <summary>
        /// Set the device into non-connectable mode.
        /// </summary>
        /// <returns>DeviceStatus</returns>
        DeviceStatus DisconnectDevice();

        /// <summary>
        /// Get the Auto-pairing status for a Fenlario device.
        /// </summary>
        bool IsAutoPairing { get; }

        /// <summary>
        /// Set the Auto-pairing status for a Fenlario device.
        /// </summary>
        /// <param name="isAuto">Is Auto Pairing.</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus SetAutoPairing(bool isAuto);

        /// <summary>
        /// Set device into pairing mode.
        /// </summary>
        /// <returns>DeviceStatus</returns>
        DeviceStatus StartPairing();

        /// <summary>
        /// Request the device name for the paired device.
        /// </summary>
        /// <returns>DeviceStatus</returns>
        DeviceStatus GetDeviceList();

        /// <summary>
        /// Set to clear last paired device.
        /// </summary>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ClearPairing();

        /// <summary>
        /// Get the name associated with the remote device being paired  
        /// </summary>
        string GetConnectedDeviceName { get; }

        /// <summary>
        /// Check if device supports getting Pairing List.
        /// </summary>
        /// <returns>True if supported, false otherwise.</returns>
        bool IsPairingListSupported { get; }

        /// <summary>
        /// Gets the paired device list.
        /// </summary>
        List<IBluetoothDevice> GetPairedDevice();

        /// <summary>
        /// Set to connect the device to a specified paired device address.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth Address.</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ConnectPairedDevice(string bluetoothAddress);

        /// <summary>
        /// Set to disconnect the device with a specified paired device address.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth Address.</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus DisconnectPairedDevice(string bluetoothAddress);

        /// <summary>
        /// Set to clear the device with a specified paired device address.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth Address.</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ClearPairedDevice(string bluetoothAddress);
    }
}
