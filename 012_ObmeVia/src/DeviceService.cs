/*
 * Connects to the native Fenlario layer, turns its callbacks into .NET events and keeps the list
 * of attached devices. The constructor records the client id, hands the core callback delegates to
 * the native initializer and, on success, adds busylight, button-configuration and pairing-list
 * callbacks. Attach and detach callbacks add and remove Device instances under deviceLock, while
 * DeviceAdded is held back until the first scan has finished. Translated button callbacks set the
 * shared TranslatedEvents flag while they drive the matching Device setter, then raise
 * TranslatedButtonInput with the possibly adjusted button and value. Dispose disposes every listed
 * device and then shuts the native connection down.
 */
namespace ObmeVia
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Class to listen for device changes
    /// </summary>
    public class DeviceService : IDeviceService, IDisposable
    {
        #region Delegates

        /// <summary>
        /// Each native callback is held in a field so the delegate stays reachable for as long as
        /// native code may call it; a delegate referenced only by a local could be garbage
        /// collected while its function pointer is still in use.
        /// </summary>
        private Native.FirstScanForDevicesDoneFunc _firstScanDoneDelegate;
        private Native.DeviceAttachedFunc _deviceAttachedDelegate;
        private Native.DeviceRemovedFunc _deviceDetachedDelegate;
        private Native.ButtonInDataRawHidFunc _buttonInDataRawHidDelegate;
        private Native.ButtonInDataTranslatedFunc _buttonInDataTranslatedDelegate;
        private Native.BusylightFunc _busyLightDelegate;
        private Native.ButtonGnpEventFunc _buttonGnpRemoteMmiEventDelegate;
        private Native.PairingList _pairingListDelegate;

        #endregion

        #region Private Properties

        /// <summary>
        /// Locked on the list itself in AvailableDevices, DeviceAttachedEvent, DeviceDetachedEvent and Dispose. The
        /// callbacks also hold deviceLock.
        /// </summary>
        private readonly List<IDevice> _availableDevices;
        private string _clientId;
        private string _sdkVersion;
        /// <summary>
        /// Set once by FirstScanDoneEvent and never cleared; until then DeviceAttachedEvent lists
        /// devices without raising DeviceAdded.
        /// </summary>
        private bool _isFirstScanDone;

        #endregion

        /// <summary>
        /// Raised with the fixed text "Scan done" once the initial scan completes; devices found
        /// before it are only visible through AvailableDevices.
        /// </summary>
        public event EventHandler<string> FirstScanDone;
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
        public event EventHandler<RawButtonInputEventArgs> RawButtonInput;
        public event EventHandler<ButtonConfigurationEventArgs> ButtonConfigurationInput;
        public event EventHandler<BluetoothPairingListEventArgs> BluetoothPairingList;

        #region Public Properties

        public ReadOnlyCollection<IDevice> AvailableDevices
        {
            get
            {
                lock (_availableDevices)
                {
                    // A copy is wrapped, so later attaches and detaches do not show through the
                    // returned collection.
                    return _availableDevices.ToList().AsReadOnly();
                }
            }
        }
              

        public string ClientId
        {
            get { return _clientId; }
            // Setting the id also passes it to the native layer through Fenlario_SetAppID.
            private set
            {
                _clientId = value;
                Native.Fenlario_SetAppID(value);
            }
        }

        public string SdkVersion
        {
            get
            {
                // Read lazily into a 10-character buffer and cached; an empty result is not
                // cached, so the next read asks the native layer again.
                if (String.IsNullOrEmpty(_sdkVersion))
                {
                    var sb = new StringBuilder(10);
                    Native.Fenlario_GetVersion(sb, sb.Capacity);
                    _sdkVersion = sb.ToString();
                }
                return _sdkVersion;
            }
        }

        #endregion

        #region Methods

        internal DeviceService(string clientId)
        {
            _availableDevices = new List<IDevice>();

            // The client id reaches the native layer before Fenlario_Initialize is called.
            ClientId = clientId;

            // The delegates are created once and stored before being passed to native code, so the
            // same instances stay referenced by this object.
            _firstScanDoneDelegate = FirstScanDoneEvent;
            _deviceAttachedDelegate = DeviceAttachedEvent;
            _deviceDetachedDelegate = DeviceDetachedEvent;
            _buttonInDataRawHidDelegate = ButtonCallbackRawEvent;
            _buttonInDataTranslatedDelegate = ButtonCallbackTranslatedEvent;
            _busyLightDelegate = BusyLightEvent;
            _buttonGnpRemoteMmiEventDelegate = ButtonRemoteMmiGnpEvent;
            _pairingListDelegate = PairingListEvent;

            // Initialize takes the five core callbacks; the three extra callbacks are registered
            // only when it reports success.
            if (Native.Fenlario_Initialize(_firstScanDoneDelegate, _deviceAttachedDelegate, _deviceDetachedDelegate,
                                        _buttonInDataRawHidDelegate, _buttonInDataTranslatedDelegate, 1))
            {
                Native.Fenlario_RegisterBusylightEvent(_busyLightDelegate);
                Native.Fenlario_RegisterForGNPButtonEvent(_buttonGnpRemoteMmiEventDelegate);
                Native.Fenlario_RegisterPairingListCallback(_pairingListDelegate);
            }
            else
            {
                // On failure the native layer is shut down but the constructor still completes,
                // leaving an instance with an empty device list and none of the extra callbacks
                // registered.
                Dispose();
            }
            
        }

        void FirstScanDoneEvent()
        {
            lock (deviceLock)
            {
                // The flag is set under deviceLock, so an attach callback sees either the old or
                // the new value; from here on attaches raise DeviceAdded.
                _isFirstScanDone = true;
                var handler = FirstScanDone;
                if (handler != null) handler(this, "Scan done");
            }
        }

        /// <summary>
        /// Serializes the first-scan, attach, detach and translated-button callbacks against each
        /// other; code that holds both locks takes this one before the list lock.
        /// </summary>
        private object deviceLock = new object();

        void DeviceAttachedEvent(Native.FenlarioDeviceInfo deviceInfo)
        {
            lock (deviceLock)
            {
                // All native strings are copied into managed strings here, before the info block
                // is handed back to the native layer.
                var device = new Device
                    {
                        DeviceId = deviceInfo.DeviceId,
                        ProductId = deviceInfo.ProductId,
                        Name = Marshal.PtrToStringAnsi(deviceInfo.DeviceName),
                        ParentInstanceId = Marshal.PtrToStringAnsi(deviceInfo.ParentInstanceId),
                        UsbDevicePath = Marshal.PtrToStringAnsi(deviceInfo.UsbDevicePath),
                        ErrorStatus = deviceInfo.ErrorStatus,
                        IsDongleDevice = deviceInfo.IsDongleDevice,
                        DongleName = Marshal.PtrToStringAnsi(deviceInfo.DongleName),
                        VariantType = Marshal.PtrToStringAnsi(deviceInfo.VariantType),
                        ElectronicSerialNumber = Marshal.PtrToStringAnsi(deviceInfo.ElectronicSerialNumber)
                    };

                // Called only after every pointer field of deviceInfo has been copied out above.
                Native.Fenlario_FreeDeviceInfo(deviceInfo);

                lock (_availableDevices)
                {
                    if (!_availableDevices.Contains(device)) _availableDevices.Add(device);
                }
                // Battery support is probed on a thread-pool task so the callback does not wait on
                // the device; until it succeeds, IsBatteryStatusSupported stays false.
                Task.Factory.StartNew(() => this.GetBatteryStatus(device));

                // Devices reported during the initial scan are listed silently; DeviceAdded is
                // raised, while deviceLock is still held, only for later attaches.
                if (_isFirstScanDone)
                {
                    if (DeviceAdded != null)
                    {
                        DeviceAdded(this, new DeviceAddedEventArgs { Device = device });
                    }
                }
                // GARBAGE COLLECT 
                System.GC.Collect(); 
            }
        }

        void DeviceDetachedEvent(ushort deviceId)
        {
            lock (deviceLock)
            {
                // An unknown id or an empty list leaves the list unchanged and raises no event.
                if (_availableDevices.Count > 0)
                {
                    IDevice device;
                    lock (_availableDevices)
                    {
                        // Only the first device with the matching id is removed; the event is
                        // raised with that same instance after the list lock is released.
                        device = _availableDevices.FirstOrDefault(s => s.DeviceId == deviceId);
                        if (device != null) _availableDevices.Remove(device);
                    }
                    if (device != null && DeviceRemoved != null)
                    {
                        DeviceRemoved(this, new DeviceRemovedEventArgs { Device = device });
                    }
                }
            }
        }
        void ButtonCallbackRawEvent(ushort deviceId, ushort usagePage, ushort usage, bool buttonInData)
        {
            // Raw HID input is forwarded as is, without a lock or a check that the id belongs to a
            // listed device.
            if (RawButtonInput != null)
                RawButtonInput(this, new RawButtonInputEventArgs
                    {
                        DeviceId = deviceId,
                        UsagePage = usagePage,
                        Usage = usage,
                        Value = buttonInData
                    });
        }

        void ButtonCallbackTranslatedEvent(ushort deviceId, ButtonId buttonId, bool buttonInData)
        {
            lock (deviceLock)
            {
                IDevice device;
                try
                {
                    // Single throws when no device or more than one device has this id; either
                    // case drops the input without raising an event.
                    device = _availableDevices.Single(s => s.DeviceId == deviceId);
                }
                catch
                {
                    return;
                }

                var processButtonId = buttonId;
                // While this flag is true, the Device setters still call the native layer but,
                // unless the device is locked, skip updating their cached state and the status
                // checks.
                TranslatedEvents.IsTranslatedStatus = true;
                switch (processButtonId)
                {
                    case ButtonId.OffHook:
                        processButtonId = ButtonId.OffHook;
                        device.SetHookState(buttonInData);
                        break;
                    case ButtonId.Mute:
                        processButtonId = ButtonId.Mute;
                        // Mute input that matches the current state is inverted so the press
                        // toggles: with IsMicrophoneMuted false, an input of false is sent and
                        // reported as true.
                        if (buttonInData == device.IsMicrophoneMuted) buttonInData = !buttonInData;
                        device.SetMicrophoneMuted(buttonInData);
                        break;
                    case ButtonId.Flash:
                        // Flash is always reported as OnHold; an input equal to IsOnHold is
                        // inverted first, so with IsOnHold true an input of true takes the call
                        // off hold and is reported as false. SetCallOnHold also sets the hook
                        // state to the opposite of the hold value.
                        if (buttonInData != device.IsOnHold)
                        {
                            processButtonId = ButtonId.OnHold;
                            device.SetCallOnHold(buttonInData);
                        }
                        else
                        {
                            processButtonId = ButtonId.OnHold;
                            buttonInData = !buttonInData;
                            device.SetCallOnHold(buttonInData);
                        }
                        break;
                    case ButtonId.Online:
                        processButtonId = ButtonId.Online;
                        device.SetAudioLinkState(buttonInData);
                        break;
                }
                // Buttons other than these four reach the event with their id and value unchanged.
                if (TranslatedButtonInput != null)
                    TranslatedButtonInput(this, new TranslatedButtonInputEventArgs
                        {
                            DeviceId = deviceId,
                            ButtonId = processButtonId,
                            Value = buttonInData
                        });

                // Cleared only after the handlers return, so Device setters called from a handler
                // still see the translated state.
                TranslatedEvents.IsTranslatedStatus = false;
            }
        }

        void BusyLightEvent(ushort deviceId, bool busyLight)
        {
            // Busylight changes are reported through TranslatedButtonInput as ButtonId.BusyLight,
            // without a lock or any Device update.
            if (TranslatedButtonInput != null)
                TranslatedButtonInput(this, new TranslatedButtonInputEventArgs
                    {
                        DeviceId = deviceId,
                        ButtonId = ButtonId.BusyLight,
                        Value = busyLight
                    });
        }

        void ButtonRemoteMmiGnpEvent(ushort deviceId, IntPtr buttonTakeOverEvent)
        {
            // The native event is a chain of three structures: the event points to its info, which
            // holds the button key and points to the event type whose key becomes
            // ButtonEventTypeKey.
            var takeOverEvent = Marshal.PtrToStructure<Native.ButtonTakeOverEvent>(buttonTakeOverEvent);
            var eventInfo = Marshal.PtrToStructure<Native.ButtonTakeOverEventInfo>(takeOverEvent.buttonTakeOverEventInfo);
            var type = Marshal.PtrToStructure<Native.ButtonTakeOverEventType>(eventInfo.buttonTakeOverEventType);

            if (ButtonConfigurationInput != null)
                ButtonConfigurationInput(this, new ButtonConfigurationEventArgs
                                                   {
                                                       DeviceId = deviceId,
                                                       ButtonTypekey = eventInfo.ButtonTypeKey,
                                                       ButtonEventTypeKey = type.Key
                                                   });
        }

        void PairingListEvent(ushort deviceId, IntPtr pairingList)
        {
            List<IBluetoothDevice> availableDevices = new List<IBluetoothDevice>();
            // A null list pointer still raises BluetoothPairingList, with an empty device list.
            if (pairingList != IntPtr.Zero)
            {
                var pairedList = Marshal.PtrToStructure<Native.FenlarioPairingList>(pairingList);

                var deviceList = new Native.FenlarioPairedDevice[pairedList.PairedDeviceCount];
                var structSize = Marshal.SizeOf<Native.FenlarioPairedDevice>();

                // Entries are read from a contiguous native array by advancing the pointer one
                // structure size per step; with a size of 100, reads start at p, p+100, p+200.
                for (var i = 0; i < pairedList.PairedDeviceCount; i++)
                {
                    deviceList[i] = Marshal.PtrToStructure<Native.FenlarioPairedDevice>(pairedList.PairedDeviceInfo);
                    // Only lists of type CurrentlyAvailable contribute devices; any other type
                    // walks the entries but raises the event with an empty list.
                    if (pairedList.listType == PairingListType.CurrentlyAvailable)
                        try
                        {
                            // A failure while building one entry skips that entry and keeps the
                            // rest.
                            availableDevices.Add(new BluetoothDevice
                            {
                                BluetoothAddress = deviceList[i].DeviceBTAddr,
                                Name = deviceList[i].DeviceName
                            });
                        }
                        catch
                        {
                        }

                    // The address is widened to the process word size before the structure size is
                    // added.
                    if (Environment.Is64BitProcess)
                        pairedList.PairedDeviceInfo = (IntPtr)(pairedList.PairedDeviceInfo.ToInt64() + structSize);
                    else
                        pairedList.PairedDeviceInfo = (IntPtr)(pairedList.PairedDeviceInfo.ToInt32() + structSize);
                }
            }
            if (BluetoothPairingList != null)
                BluetoothPairingList(this, new BluetoothPairingListEventArgs
                                               {
                                                   DeviceId = deviceId,
                                                   AvailableDevices = availableDevices
                                               });
        }
        #endregion

        #region deviceDetails
        /// <summary>
        /// Only probes support: the level and flags are discarded, and IsBatteryStatusSupported is
        /// set to true on ReturnOk and otherwise left as it was.
        /// </summary>
        void GetBatteryStatus(Device device)
        {
            int batteryLevel = 0;
            bool charging = false;
            bool batteryLow = false;
            if (Native.Fenlario_GetBatteryStatus((ushort) device.DeviceId, ref batteryLevel, ref charging,
                                         ref batteryLow) == DeviceStatus.ReturnOk)
            {
                device.IsBatteryStatusSupported = true;
            }
        }
        #endregion deviceDetails
        /// <summary>
        /// Holds the list lock throughout, so AvailableDevices readers wait until the list is
        /// cleared and the native layer is shut down.
        /// </summary>
        public void Dispose()
        {
            lock (_availableDevices)
            {
                foreach (var device in _availableDevices)
                {
                    device.Dispose();
                }
                _availableDevices.Clear();
                // Native shutdown runs after the devices are disposed: softphone ready is cleared,
                // the application connection dropped, then the layer uninitialized.
                Native.Fenlario_SetSoftphoneReady(false);
                Native.Fenlario_DisconnectFromFenlarioApplication();
                Native.Fenlario_Uninitialize();
            }
        }
    }
}
