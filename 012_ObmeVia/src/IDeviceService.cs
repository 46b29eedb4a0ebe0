using System;
using System.Collections.ObjectModel;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the device service APIs such as connect client, disconnect client,
    /// set device readiness, and using other services of the device.
    /// </summary>
    public interface IDeviceService : IDisposable
    {
        /// <summary>
        /// This event is raised once after the first scan is completed by the HIS.
        /// </summary>
        event EventHandler<string> FirstScanDone;

        /// <summary>
        /// This event is raised whenever a device is added to the system.
        /// </summary>
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;

        /// <summary>
        /// This event is raised whenever a device is removed from the system.
        /// </summary>
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        /// <summary>
        /// This event is raised when a button event on a device results in the SDK sending an PCMMI button event.
        /// </summary>
        event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;

        /// <summary>
        /// This event is called when a raw button event is read from device and needs to be processed.<BR/>
        /// Note! The RawButtonInput is some events mapped translated events, so its not as pure raw data as assumed. <BR/>
        /// The usage is - if you have a button stated - and you don't the TranslatedButtonInput support as the ButtonId are missing/undefined.
        /// </summary>
        event EventHandler<RawButtonInputEventArgs> RawButtonInput;
        
        /// <summary>
        /// This event is raised whenever configurable buttons on device changes.
        /// </summary>
        event EventHandler<ButtonConfigurationEventArgs> ButtonConfigurationInput;

        /// <summary>
        /// This event is raised whenever a pairing list event is read from device.
        /// </summary>
        event EventHandler<BluetoothPairingListEventArgs> BluetoothPairingList;

        /// <summary>
        /// This collection shows all the Fenlario devices available in the system.
        /// </summary>
        ReadOnlyCollection<IDevice> AvailableDevices { get; }

        /// <summary>
        /// This property gets the version of the SDK.
        /// </summary>
        string SdkVersion { get; }
    }
}
