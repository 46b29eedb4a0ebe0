namespace ObmeVia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Device class to represent an As-Sync device
    /// </summary>
    internal class Device : IDevice, IBluetoothAdapter, ISettings, IConfigurableButtonEvents, IDisposable
    {
        /// <summary>
        /// Only code in this assembly creates devices. DeviceService builds one per attach callback
        /// and fills the internal setters from the native device info.
        /// </summary>
        internal Device() { }
        #region Public Properties

        /// <summary>
        /// Unique ID for the device, used as the context parameter for the other functions in the SDK.
        /// </summary>
        public int DeviceId { get; internal set; }

        /// <summary>
        /// Variant Type Of Device,
        /// Examples:
        /// "standard" for offical Produts,
        /// "Microsoft" for Microsoft branded Products,
        /// "Activ" for Products with Activ edition.
        /// </summary>
        public string VariantType { get; internal set; }

        /// <summary>
        /// Electronic Serial Number (ESN) of the device.
        /// Read from the device after getting the upgrade device event.
        /// To verify if it is available, confirm by the function: IsElectronicSerialNumberSupported()
        /// </summary>
        public string ElectronicSerialNumber { get; internal set; }

        /// <summary>
        /// Unique Product ID for the device
        /// </summary>       
        public int ProductId { get; internal set; }

        /// <summary>
        /// Name of the device
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Audio device name of the device
        /// </summary>
        public string AudioDeviceName { get; internal set; }

        /// <summary>
        ///Firmware version of the device, retrieved in string format
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // Each read asks the device again. An empty string means the native call did not
                // return ReturnOk.
                return GetFirmwareVersion();
            }
        }

        /// <summary>
        /// USB device path
        /// Example: USB\\VID_0B0E&PID_241C&0x1031012305BE12A01 
        /// VID=Vendor ID, PID=Product ID, 0x1031012305BE12A0=Serial number
        /// </summary>
        public string UsbDevicePath { get; internal set; }

        public string DeviceInstanceId { get; internal set; }

        public string ParentInstanceId { get; internal set; }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        public string SerialNumber
        {
            // Each read asks the device again, so repeated reads cost a native call each time.
            get { return GetSerialNumber(); }
        }

        /// <summary>
        /// Last thrown error status of the device
        /// </summary>
        public ErrorStatus ErrorStatus { get; internal set; }

        /// <summary>
        /// ErrorStatus in string 
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            // The native string is copied into a managed string before it is freed, so this order
            // must be kept.
            var strPointer = Native.Fenlario_GetErrorString(ErrorStatus);
            var retStr = Marshal.PtrToStringAnsi(strPointer);
            Native.Fenlario_FreeString(strPointer);
            return retStr;
        }

        /// <summary>
        /// Proprietory HID Telephony interface flag
        /// </summary>
        public bool HasProprietaryHidTelephonyInterface { get; internal set; }

        /// <summary>
        /// Flag that indicates wether this device is Lync compliant
        /// </summary>
        public bool IsLyncCompliant { get; internal set; }

        /// <summary>
        /// Flag that indicates if inband ringer is supported
        /// </summary>
        public bool IsInBandRingerSupported
        {
            // DeviceId is cast to ushort without a range check, so it must stay within 0..65535;
            // for example 65537 would become 1. Support flags written as getters query the device
            // on each read, while the internal-set flags are filled once when the device is
            // attached.
            get { return Native.Fenlario_IsRingerSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if outband ringer is supported
        /// </summary>
        public bool IsOutBandRingerSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if this device uses inband ringer
        /// </summary>
        private bool _useInBandRinger;
        /// <summary>
        /// Only stores the choice; setting it sends nothing to the device.
        /// </summary>
        public bool UseInBandRinger
        {
            get { return _useInBandRinger; }
            set { _useInBandRinger = value; }
        }

        /// <summary>
        /// Flag that indicates if Hook state is supported
        /// </summary>
        public bool IsHookStateSupported
        {
            get { return Native.Fenlario_IsOffHookSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if mute is supported
        /// </summary>
        public bool IsMicrophoneMuteSupported
        {
            get { return Native.Fenlario_IsMuteSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if call on hold is supported
        /// </summary>
        public bool IsCallOnHoldSupported
        {
            get { return Native.Fenlario_IsHoldSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if call ID is supported
        /// </summary>
        public bool IsCallerIdSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if battery status is supported
        /// </summary>
        public bool IsBatteryStatusSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if line busy is supported
        /// </summary>
        public bool IsLineBusySupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if out of range supported
        /// </summary>
        public bool IsOutOfRangeSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if busylight is supported
        /// </summary>
        public bool IsSetBusylightSupported
        {
            get { return Native.Fenlario_IsBusylightSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if message waiting is supported
        /// </summary>
        public bool IsMessageWaitingSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if QD connection state is supported
        /// </summary>
        public bool IsQdConnectionStateSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if Jack connection state is supported
        /// </summary>
        public bool IsJackConnectionStateSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if audio link is supported
        /// </summary>
        public bool IsAudioLinkSupported
        {
            get { return Native.Fenlario_IsOnlineSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Flag that indicates if audio link is open
        /// </summary>
        public bool IsAudioLinkOpen { get; internal set; }

        /// <summary>
        /// Flag that indicates if communication link is supported
        /// </summary>
        public bool IsCommunicationLinkSupported { get; internal set; }

        /// <summary>
        /// Flag that indicates if communication link is open
        /// </summary>
        public bool IsCommunicationLinkOpen { get; internal set; }

        /// <summary>
        /// Flag that indicates if microphone is muted
        /// </summary>
        public bool IsMicrophoneMuted { get; internal set; }

        /// <summary>
        /// Flag that indicates if ringer is ringing
        /// </summary>
        public bool IsRinging { get; internal set; }

        /// <summary>
        /// Flag that indicates if off hook
        /// </summary>
        public bool IsOffHook { get; internal set; }

        /// <summary>
        /// Flag that indicates if call on hold
        /// </summary>
        public bool IsOnHold { get; internal set; }

        /// <summary>
        /// Flag that indicates if line busy
        /// </summary>
        public bool IsLineBusy { get; internal set; }

        /// <summary>
        /// Flag that indicates if out of range
        /// </summary>
        public bool IsOutOfRange { get; internal set; }

        private bool _isBusylightOn;
        /// <summary>
        /// Flag that indicates if busylight is ON
        /// </summary>
        public bool IsBusylightOn
        {
            get
            {
                return Native.Fenlario_GetBusylightStatus((ushort)DeviceId);
            }
            internal set
            {
                _isBusylightOn = value;
            }
        }

        /// <summary>
        /// Flag that indicates if headset is docked
        /// </summary>
        public bool IsHeadsetDocked { get; internal set; }

        /// <summary>
        /// Flat that indicates if headset is QD connected
        /// </summary>
        public bool IsHeadsetQdConnected { get; internal set; }

        /// <summary>
        /// Flat that indicates if headset is connected to 2.5mm jack
        /// </summary>
        public bool IsHeadsetJackConnected { get; internal set; }

        /// <summary>
        /// Flat that indicates if device is dongle
        /// </summary>
        public bool IsDongleDevice { get; internal set; }

        /// <summary>
        /// Returns the name of the dongle.
        /// </summary>
        public string DongleName { get; internal set; }

        /// <summary>
        /// Version number of the device upgrade API.
        /// </summary>
        public string VersionNumber { get; internal set; }

        private bool _isLocked;
        /// <summary>
        /// Flag that indicates if the device is locked
        /// </summary>
        public bool IsLocked
        {
            get
            {
                // The lock state is read from the device on every access.
                return Native.Fenlario_IsLocked((ushort)DeviceId);
            }
            internal set
            {
                _isLocked = value;
            }
        }

        #endregion


        /// <summary>
        /// Lock the device
        /// </summary>
        /// <returns>True if the device is locked successfully</returns>
        public bool Lock()
        {
            // Both ReturnOk and DeviceLock are taken as holding the lock.
            var res = Native.Fenlario_GetLock((ushort)DeviceId);
            if (res == DeviceStatus.ReturnOk || res == DeviceStatus.DeviceLock)
            {
                IsLocked = true;
            }
            // The getter asks the device again, so the result reflects the device rather than only
            // this call's status.
            return IsLocked;
        }

        /// <summary>
        /// Unlock the device
        /// </summary>
        /// <returns>True if the device is unlocked successfully</returns>
        public bool Unlock()
        {
            // Both ReturnOk and DeviceNotLock are taken as released.
            var res = Native.Fenlario_ReleaseLock((ushort)DeviceId);
            if (res == DeviceStatus.ReturnOk || res == DeviceStatus.DeviceNotLock)
            {
                IsLocked = false;
            }
            return !IsLocked;
        }

        /// <summary>
        /// Method to check the device status with set of Exceptions
        /// </summary>
        /// <param name="status">Device status</param>
        public static void CheckDeviceStatusForExceptions(DeviceStatus status)
        {
            // Only ReturnOk returns normally; every other status throws. Removed and not-locked
            // map to their own exception types, NotSupported to a fixed message, and anything else
            // to a message holding the status name.
            switch (status)
            {
                case DeviceStatus.DeviceRemoved:
                    throw new DeviceRemovedException(DeviceRemoved);
                case DeviceStatus.DeviceNotLock:
                    throw new DeviceNotLockedException(DeviceNotLocked);
                case DeviceStatus.NotSupported:
                    throw new Exception(FunctionalityNotSupported);
                case DeviceStatus.ReturnOk:
                    break;
                default:
                    throw new Exception("Exception: " + status);
            }
        }

        /// <summary>
        /// Notify the device of the off hook state
        /// </summary>
        /// <param name="offHook">True to enable, false to disable</param>
        public void SetHookState(bool offHook)
        {
            // The native call is always made. Local state and error checks apply only outside a
            // translated button event, or when the device is locked. NotSupported never throws
            // here.
            var res = Native.Fenlario_SetOffHook((ushort)DeviceId, offHook);

            // IsTranslatedStatus is set by DeviceService while it replays a device button press.
            // In that window failures are not raised unless the device reports itself locked.
            if (!TranslatedEvents.IsTranslatedStatus || IsLocked)
            {
                IsOffHook = offHook;
                if (res != DeviceStatus.NotSupported)
                    CheckDeviceStatusForExceptions(res);
            }
        }

        /// <summary>
        /// Notify the device if audio link(wired) is open.
        /// </summary>
        /// <param name="linkOpen">True to open, false to close the audio link</param>
        public void SetAudioLinkState(bool linkOpen)
        {
            var res = Native.Fenlario_SetOnline((ushort)DeviceId, linkOpen);

            if (!TranslatedEvents.IsTranslatedStatus || IsLocked)
            {
                IsAudioLinkOpen = linkOpen;
                if (res != DeviceStatus.NotSupported)
                    CheckDeviceStatusForExceptions(res);
            }
        }

        /// <summary>
        /// Notify the device if communication link(wireless) is open
        /// Autonomous devices only
        /// </summary>
        /// <param name="linkOpen">True to open, false to close the communication link</param>
        public void SetCommunicationLinkState(bool linkOpen)
        {
            // Always throws, because the status passed is NotSupported.
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        /// <summary>
        /// Notify the device if microphone is muted
        /// </summary>
        /// <param name="muted">True to mute, false to un-mute</param>
        public void SetMicrophoneMuted(bool muted)
        {
            var res = Native.Fenlario_SetMute((ushort)DeviceId, muted);

            if (!TranslatedEvents.IsTranslatedStatus || IsLocked)
            {
                IsMicrophoneMuted = muted;
                if (res != DeviceStatus.NotSupported)
                    CheckDeviceStatusForExceptions(res);
            }
        }

        /// <summary>
        /// Method to enable/disable the device ringer without caller name
        /// </summary>
        /// <param name="ringing">True to start ringing, false to stop ringing.</param>
        public void SetRinger(bool ringing)
        {
            var res = Native.Fenlario_SetRinger((ushort)DeviceId, ringing);

            if (!TranslatedEvents.IsTranslatedStatus || IsLocked)
            {
                IsRinging = ringing;
                if (res != DeviceStatus.NotSupported)
                    CheckDeviceStatusForExceptions(res);
            }
        }

        /// <summary> 
        /// Set ringer on/off
        /// Not supported in this version
        /// </summary>
        /// <param name="ringing"></param>
        /// <param name="callerId"></param>
        public void SetRinger(bool ringing, string callerId)
        {
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        /// <summary> 
        /// Set ringer on/off
        /// Not supported in this version
        /// </summary>
        /// <param name="ringing"></param>
        /// <param name="noRingTone"></param>
        public void SetRinger(bool ringing, bool noRingTone)
        {
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        /// <summary>
        /// Notify device of called id (aka Caller ID).
        /// </summary>
        /// <param name="callerId">The id of the caller.</param>
        public void SetCallerId(string callerId)
        {
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        /// <summary>
        /// Notify the device if call if on hold
        /// </summary>
        /// <param name="onHold">True to put on hold, false to take off hold</param>
        public void SetCallOnHold(bool onHold)
        {
            // The hook state is changed first: going on hold puts the device on hook, leaving hold
            // takes it off hook. If SetHookState throws, the hold request is never sent.
            SetHookState(!onHold);
            var res = Native.Fenlario_SetHold((ushort)DeviceId, onHold);
            if (!TranslatedEvents.IsTranslatedStatus || IsLocked)
            {
                IsOnHold = onHold;
                if (res != DeviceStatus.NotSupported)
                    CheckDeviceStatusForExceptions(res);
            }
        }

        /// <summary>
        /// Notify the device if message is waiting
        /// </summary>
        /// <param name="msgWaiting">True to set waiting, false to unset</param>
        public void SetMessageWaiting(bool msgWaiting)
        {
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        /// <summary>
        /// Notify the device if busylight is lit
        /// </summary>
        /// <param name="on">Trun on if true else turn off</param>
        public void SetBusylightState(bool on)
        {
            // The stored flag is updated whatever the result, even when the status check below
            // throws.
            var res = Native.Fenlario_SetBusylightStatus((ushort)DeviceId, on);
            _isBusylightOn = on;

            if (res != DeviceStatus.NotSupported)
                CheckDeviceStatusForExceptions(res);
        }

        /// <summary>
        /// Get the battery status
        /// </summary>
        /// <returns>BatteryStatus for the device</returns>
        public BatteryStatus GetBatteryStatus()
        {
            // These defaults are returned as they are when the device answers NotSupported. An
            // unsupported device therefore reports level 0, not charging, not low.
            int batteryLevel = 0;
            bool charging = false;
            bool batteryLow = false;
            var res = Native.Fenlario_GetBatteryStatus((ushort)DeviceId, ref batteryLevel, ref charging,
                ref batteryLow);

            if (res != DeviceStatus.NotSupported)
                CheckDeviceStatusForExceptions(res);

            return new BatteryStatus { LevelInPercent = batteryLevel, BatteryLow = batteryLow, Charging = charging };
        }

        /// <summary>
        /// Read from device the phone number related to the given id.
        /// </summary>
        /// <param name="id">PhoneNumberId</param>
        /// <returns>Phone number</returns>
        public string GetPhoneNumber(PhoneNumberId id)
        {
            // NotSupported always throws, so callers never receive a value from this method.
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
            return String.Empty;
        }

        /// <summary>
        /// Set the Proprietory HID telephony interface flag 
        /// </summary>
        public void SelectProprietaryHidTelephonyInterface()
        {
            CheckDeviceStatusForExceptions(DeviceStatus.NotSupported);
        }

        #region Private Properties

        #region Get Device Identifiers
        private string GetSerialNumber()
        {
            // The capacity of 12 is passed as the buffer size the native call may fill. Trailing
            // NULs are trimmed. Any status other than ReturnOk gives an empty string rather than
            // an exception.
            var serialNumber = new System.Text.StringBuilder(12);
            if (Native.Fenlario_GetSerialNumber((ushort)DeviceId, serialNumber, serialNumber.Capacity) == DeviceStatus.ReturnOk)
                return serialNumber.ToString().TrimEnd('\0');

            return String.Empty;
        }
        #endregion

        #region Firmware Version

        /// <summary>
        /// The version of the device firmware.
        /// </summary>
        private string GetFirmwareVersion()
        {
            // The capacity of 12 is passed as the buffer size. Failure gives an empty string
            // rather than an exception.
            var version = new System.Text.StringBuilder(12);
            if (Native.Fenlario_GetFirmwareVersion((ushort)DeviceId, version, version.Capacity) == DeviceStatus.ReturnOk)
                return version.ToString();

            return String.Empty;
        }


        #endregion

        #endregion

        #region Device Image Methods
        /// <summary>
        /// Retrieve the device thumbnail image path
        /// </summary>
        /// <returns></returns>
        public string GetDeviceImageThumbnailPath()
        {
            // The path is copied before the native string is freed. A null pointer yields null.
            var ptr = Native.Fenlario_GetDeviceImageThumbnailPath((ushort)DeviceId);
            var str = Marshal.PtrToStringAnsi(ptr);
            Native.Fenlario_FreeString(ptr);
            return str;
        }

        /// <summary>
        /// Retrieve the device image path
        /// </summary>
        /// <returns></returns>
        public string GetDeviceImagePath()
        {
            var ptr = Native.Fenlario_GetDeviceImagePath((ushort)DeviceId);
            var str = Marshal.PtrToStringAnsi(ptr);
            Native.Fenlario_FreeString(ptr);
            return str;
        }
        #endregion
        #region Device Factory Reset

        /// <summary>
        /// Restore the factory reset settings on the device (for BT adapter devices)
        /// </summary>
        /// <param name="isBluetoothUi"></param>
        public void FactoryReset(bool isBluetoothUi)
        {
            // Throws on every status but ReturnOk, including NotSupported, unlike the hook and
            // ringer setters.
            CheckDeviceStatusForExceptions(Native.Fenlario_FactoryReset((ushort)DeviceId, isBluetoothUi));
        }
        #endregion
        #region Device Settings

        /// <summary>
        /// Get All Device Settings from the device
        /// </summary>
        /// <returns></returns>
        public List<ISetting> GetSettings()
        {
            // ErrorStatus is overwritten with this read's outcome, so GetErrorMessage then
            // describes this call.
            var errorStatus = ErrorStatus.NoError;
            var readSettings = DeviceSettings.ReadSettingsFromDevice((ushort)DeviceId, null,
                                                                     SettingsMode.None, null, null, ref errorStatus);
            ErrorStatus = errorStatus;
            return readSettings;
        }

        /// <summary>
        /// Set settings to device
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public DeviceStatus SetSettings(List<ISetting> settings)
        {
            // Failures come back as the returned status; nothing is thrown here.
            return DeviceSettings.UpdateSettingsToDevice((ushort)DeviceId, settings);
        }

        /// <summary>
        /// Check whether factory reset is supported by the device
        /// </summary>
        /// <param name="isBluetoothUi"></param>
        /// <returns></returns>
        public bool IsFactoryResetSupported(bool isBluetoothUi)
        {
            return Native.Fenlario_IsFactoryResetSupported((ushort)DeviceId, isBluetoothUi);
        }

        /// <summary>
        /// Get the list of settings that failed to update.
        /// </summary>
        public List<IFailedSetting> GetFailedSettings()
        {
            return null;
        }

        #endregion
        #region BluetoothAdapter methods

        /// <summary>
        /// To connect the currently paired BT device in the BT adapter.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus ConnectDevice()
        {
            // Any status other than ReturnOk throws, so a returned value is always ReturnOk.
            var response = Native.Fenlario_ConnectBTDevice((ushort)DeviceId);
            CheckDeviceStatusForExceptions(response);
            return response;
        }

        /// <summary>
        /// To connect to the new device based on the device info passed 
        /// </summary>
        /// <param name="bluetoothAddress">bluetooth address string input</param>
        /// <returns>Device status</returns>
        public DeviceStatus ConnectDevice(string bluetoothAddress)
        {
            // The BluetoothDevice value is marshalled into a block sized for FenlarioPairedDevice, so
            // its marshalled size must not exceed that struct. Only the address is set; Name stays
            // null.
            var pairedDevice = new BluetoothDevice { BluetoothAddress = bluetoothAddress };
            var lpPairedDevice = Marshal.AllocHGlobal(Marshal.SizeOf<Native.FenlarioPairedDevice>());
            // fDeleteOld is false because the block is freshly allocated and holds nothing to
            // release.
            Marshal.StructureToPtr(pairedDevice, lpPairedDevice, false);
            var response = Native.Fenlario_ConnectNewDevice((ushort)DeviceId, lpPairedDevice);
            // The block is freed as soon as the native call returns, so the native side must copy
            // what it needs during the call. The status is returned, not thrown.
            Marshal.FreeHGlobal(lpPairedDevice);
            return response;
        }


        /// <summary>
        /// To disconnect the current connected device in the BT adapter.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus DisconnectDevice()
        {
            var response = Native.Fenlario_DisconnectBTDevice((ushort)DeviceId);
            CheckDeviceStatusForExceptions(response);
            return response;
        }

        /// <summary>
        /// To get automatic pairing setting status
        /// </summary>
        public bool IsAutoPairing
        {
            get { return Native.Fenlario_GetAutoPairing((ushort)DeviceId); }
        }

        /// <summary>
        /// To set automatic pairing setting ON or OFF
        /// </summary>
        /// <param name="isAuto">Enable = true, Disable = false</param>
        /// <returns>Device status</returns>
        public DeviceStatus SetAutoPairing(bool isAuto)
        {
            // Throws on any status but ReturnOk.
            var response = Native.Fenlario_SetAutoPairing((ushort)DeviceId, isAuto);
            CheckDeviceStatusForExceptions(response);
            return response;
        }


        /// <summary>
        /// To set Bluetooth pairing mode.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus StartPairing()
        {
            var response = Native.Fenlario_SetBTPairing((ushort)DeviceId);
            CheckDeviceStatusForExceptions(response);
            return response;
        }

        /// <summary>
        /// Trigger the event GetBluetoothPairingList to get the list of available devices in the BT adapter.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus GetDeviceList()
        {
            // The device list is not returned here. It arrives later through
            // DeviceService.BluetoothPairingList.
            var response = Native.Fenlario_SearchNewDevices((ushort)DeviceId);
            CheckDeviceStatusForExceptions(response);
            return response;
        }

        /// <summary>
        /// To clear the pairing list in the BT adapter.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus ClearPairing()
        {
            var response = Native.Fenlario_ClearPairingList((ushort)DeviceId);
            CheckDeviceStatusForExceptions(response);
            return response;
        }

        /// <summary>
        /// To get the connected device name
        /// </summary>
        public string GetConnectedDeviceName
        {
            get
            {
                var pDeviceName = Native.Fenlario_GetConnectedBTDeviceName((ushort)DeviceId);
                return Marshal.PtrToStringAnsi(pDeviceName);
            }
        }

        /// <summary>
        /// To get whether Paring List is Supported or Not
        /// </summary>
        public bool IsPairingListSupported
        {
            get { return Native.Fenlario_IsPairingListSupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Get paired devices
        /// </summary>
        /// <returns></returns>
        public List<IBluetoothDevice> GetPairedDevice()
        {
            return DeviceSettings.GetPairingList((ushort)DeviceId);
        }

        /// <summary>
        /// Connect the Paird Device in the BT adapter
        /// </summary>
        /// <param name="bluetoothAddress">bluetooth address string input</param>
        /// <returns>Device status</returns>
        public DeviceStatus ConnectPairedDevice(string bluetoothAddress)
        {
            // Same marshalling rules as ConnectDevice(string). The status is returned, not thrown.
            var pairedDevice = new BluetoothDevice { BluetoothAddress = bluetoothAddress };
            var lpPairedDevice = Marshal.AllocHGlobal(Marshal.SizeOf<Native.FenlarioPairedDevice>());
            Marshal.StructureToPtr(pairedDevice, lpPairedDevice, false);
            var response = Native.Fenlario_ConnectPairedDevice((ushort)DeviceId, lpPairedDevice);
            Marshal.FreeHGlobal(lpPairedDevice);
            return response;
        }

        /// <summary>
        /// Disconnect the Paird Device in the device
        /// </summary>
        /// <param name="bluetoothAddress">bluetooth address string input</param>
        /// <returns>Device status</returns>
        public DeviceStatus DisconnectPairedDevice(string bluetoothAddress)
        {
            var pairedDevice = new BluetoothDevice { BluetoothAddress = bluetoothAddress };
            var lpPairedDevice = Marshal.AllocHGlobal(Marshal.SizeOf<Native.FenlarioPairedDevice>());
            Marshal.StructureToPtr(pairedDevice, lpPairedDevice, false);
            var response = Native.Fenlario_DisConnectPairedDevice((ushort)DeviceId, lpPairedDevice);
            Marshal.FreeHGlobal(lpPairedDevice);
            return response;
        }

        /// <summary>
        /// To clear the given paired device in the BT adapter.
        /// </summary>
        /// <returns>Device status</returns>
        public DeviceStatus ClearPairedDevice(string bluetoothAddress)
        {
            var pairedDevice = new BluetoothDevice { BluetoothAddress = bluetoothAddress };
            var lpPairedDevice = Marshal.AllocHGlobal(Marshal.SizeOf<Native.FenlarioPairedDevice>());
            Marshal.StructureToPtr(pairedDevice, lpPairedDevice, false);
            var response = Native.Fenlario_ClearPairedDevice((ushort)DeviceId, lpPairedDevice);
            Marshal.FreeHGlobal(lpPairedDevice);
            return response;
        }

        #endregion BluetoothAdapter methods

        #region IConfigurableButtonEvents Methods

        /// <summary>
        /// To get whether Remote MMI is supported or not
        /// </summary>
        public bool IsButtonConfigurationSupported
        {
            get { return Native.Fenlario_IsRemoteMMISupported((ushort)DeviceId); }
        }

        /// <summary>
        /// Set configurable buttons in device
        /// </summary>
        public DeviceStatus SetConfigurableButtons(List<IConfigurableButton> configurableButtons)
        {
            // The same helper both sets and clears; true applies the buttons, false resets them.
            return DeviceSettings.UpdateOrClearButtonFocus((ushort)DeviceId, true, configurableButtons);
        }

        /// <summary>
        /// Reset configurable buttons in device.
        /// </summary>
        public DeviceStatus ResetConfigurableButtons(List<IConfigurableButton> configurableButtons)
        {
            return DeviceSettings.UpdateOrClearButtonFocus((ushort)DeviceId, false, configurableButtons);
        }

        /// <summary>
        /// Read configurable buttons from device
        /// </summary>
        public List<IConfigurableButton> GetConfigurableButtons()
        {
            return DeviceSettings.ReadRemoteMmiSettings((ushort)DeviceId);
        }

        #endregion IConfigurableButtonEvents Methods

        #region IDisposable Method

        public void Dispose()
        {
            // This shuts down the whole native library, not just this device.
            // DeviceService.Dispose calls it for every device before its own uninitialize.
            Native.Fenlario_Uninitialize();
        }

        #endregion

        /// <summary>
        /// Messages used by CheckDeviceStatusForExceptions for its specific status cases.
        /// </summary>
        private static string DeviceRemoved = "Device has been removed";
        
        private static string DeviceNotLocked = "Device not locked";

        private static string FunctionalityNotSupported = "Functionality not supported in current version";
    }
}
