// Stand-in for the Fenlario headset SDK's native DLL and its P/Invoke class ObmeVia.Native, written for
// this project from its callers in 012 (DeviceService, Device, DeviceSettings, IntegrationService).
// The DLL talks to a USB/Bluetooth headset and to the headset's desktop application; here neither is
// present: the device scan finds no headset (no DeviceAttached callback ever comes), the application
// cannot be connected, and every per-device call answers that the device is not there. The record
// layouts below are those the callers marshal; the entry points keep the callers' signatures.
// Compiled into ObmeVia (it uses ObmeVia's enums), so this folder has no project of its own.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace ObmeVia
{
    internal static class Native
    {
        #region Callbacks

        public delegate void FirstScanForDevicesDoneFunc();

        public delegate void DeviceAttachedFunc(FenlarioDeviceInfo deviceInfo);

        public delegate void DeviceRemovedFunc(ushort deviceId);

        public delegate void ButtonInDataRawHidFunc(ushort deviceId, ushort usagePage, ushort usage, bool buttonInData);

        public delegate void ButtonInDataTranslatedFunc(ushort deviceId, ButtonId buttonId, bool buttonInData);

        public delegate void BusylightFunc(ushort deviceId, bool busyLight);

        public delegate void ButtonGnpEventFunc(ushort deviceId, IntPtr buttonTakeOverEvent);

        public delegate void PairingList(ushort deviceId, IntPtr pairingList);

        #endregion

        #region Records

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct FenlarioDeviceInfo
        {
            public ushort DeviceId;
            public ushort ProductId;
            public IntPtr DeviceName;
            public IntPtr ParentInstanceId;
            public IntPtr UsbDevicePath;
            public ErrorStatus ErrorStatus;
            [MarshalAs(UnmanagedType.I1)] public bool IsDongleDevice;
            public IntPtr DongleName;
            public IntPtr VariantType;
            public IntPtr ElectronicSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct FenlarioPairedDevice
        {
            // Same order as BluetoothDevice (Name, BluetoothAddress), which callers marshal into a
            // block of this size.
            [MarshalAs(UnmanagedType.LPStr)] public string DeviceName;
            [MarshalAs(UnmanagedType.LPStr)] public string DeviceBTAddr;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FenlarioPairingList
        {
            public PairingListType listType;
            public int PairedDeviceCount;
            public IntPtr PairedDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DeviceSettings
        {
            public ErrorStatus errorStatus;
            public uint SettingCount;
            public IntPtr SettingInfos;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SettingInfo
        {
            [MarshalAs(UnmanagedType.LPStr)] public string Guid;
            [MarshalAs(UnmanagedType.LPStr)] public string SettingName;
            [MarshalAs(UnmanagedType.LPStr)] public string HelpText;
            public ControlType CntrlType;
            public DataType SettingDataType;
            [MarshalAs(UnmanagedType.LPStr)] public string GroupName;
            [MarshalAs(UnmanagedType.LPStr)] public string GroupHelpText;
            [MarshalAs(UnmanagedType.I1)] public bool IsDeviceRestart;
            [MarshalAs(UnmanagedType.I1)] public bool IsWirelessConnect;
            [MarshalAs(UnmanagedType.I1)] public bool IsPCsetting;
            [MarshalAs(UnmanagedType.I1)] public bool IsDepedentsetting;
            [MarshalAs(UnmanagedType.I1)] public bool IsValidationSupport;
            public int ListSize;
            public IntPtr ListKeyValues;
            public IntPtr DependentDefaultValue;
            public IntPtr CurrentValue;
            public IntPtr ValidationRules;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ListKeyValue
        {
            public int Key;
            public IntPtr Value;
            public int DependentCount;
            public IntPtr DependencySeting;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DependencySetting
        {
            [MarshalAs(UnmanagedType.LPStr)] public string Guid;
            [MarshalAs(UnmanagedType.I1)] public bool EnableFlag;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ValidationRule
        {
            public int MinLength;
            public int MaxLength;
            [MarshalAs(UnmanagedType.LPStr)] public string RegexExp;
            [MarshalAs(UnmanagedType.LPStr)] public string ErrorMessage;
        }

        /// <summary>Managed-side collection of one setting and the values read for it.</summary>
        public struct SettingDetails
        {
            public SettingInfo SettingInfo;
            public string DependentDefaultValue;
            public string CurrentValue;
            public ValidationRule ValidationRule;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ButtonTakeOverEvent
        {
            public int ButtonEventCount;
            public IntPtr buttonTakeOverEventInfo;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ButtonTakeOverEventInfo
        {
            public ushort ButtonTypeKey;
            [MarshalAs(UnmanagedType.LPStr)] public string ButtonTypeValue;
            public int ButtonEventTypeSize;
            public IntPtr buttonTakeOverEventType;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ButtonTakeOverEventType
        {
            public ushort Key;
            [MarshalAs(UnmanagedType.LPStr)] public string Value;
        }

        #endregion

        #region Library state

        /// <summary>How long the first scan of the USB and Bluetooth devices takes before it reports.</summary>
        private const int ScanDurationMs = 200;

        private static readonly object gate = new object();
        private static int generation;
        private static bool initialized;
        private static FirstScanForDevicesDoneFunc firstScanDone;

        /// <summary>No headset is attached: a device id never names a device, so it counts as removed.</summary>
        private const DeviceStatus NoDevice = DeviceStatus.DeviceRemoved;

        #endregion

        #region Library and application

        public static void Fenlario_SetAppID(string appId)
        {
        }

        public static void Fenlario_GetVersion(StringBuilder version, int length)
        {
            // The stand-in has no SDK version to report; the buffer stays empty.
        }

        /// <summary>
        /// Starts the library and its first device scan, which reports through firstScanDone after
        /// the scan has run. Returns false when the library is already initialized.
        /// </summary>
        public static bool Fenlario_Initialize(FirstScanForDevicesDoneFunc firstScanDoneFunc, DeviceAttachedFunc deviceAttached,
            DeviceRemovedFunc deviceRemoved, ButtonInDataRawHidFunc buttonRaw, ButtonInDataTranslatedFunc buttonTranslated, int scanMode)
        {
            int scan;
            lock (gate)
            {
                if (initialized)
                {
                    return false;
                }

                initialized = true;
                firstScanDone = firstScanDoneFunc;
                scan = ++generation;
            }

            Task.Run(async () =>
            {
                await Task.Delay(ScanDurationMs).ConfigureAwait(false);
                FirstScanForDevicesDoneFunc done;
                lock (gate)
                {
                    // An uninitialize (or a new initialize) in the meantime cancels this scan.
                    if (!initialized || scan != generation)
                    {
                        return;
                    }

                    done = firstScanDone;
                }

                // The scan found no headset, so no DeviceAttached callback precedes this one.
                done?.Invoke();
            });
            return true;
        }

        public static void Fenlario_Uninitialize()
        {
            lock (gate)
            {
                initialized = false;
                firstScanDone = null;
            }
        }

        // No headset means no busylight, button or pairing events: the callbacks are accepted and never called.
        public static void Fenlario_RegisterBusylightEvent(BusylightFunc busylight)
        {
        }

        public static void Fenlario_RegisterForGNPButtonEvent(ButtonGnpEventFunc buttonGnpEvent)
        {
        }

        public static void Fenlario_RegisterPairingListCallback(PairingList pairingList)
        {
        }

        /// <summary>The headset's desktop application is not running, so no client can connect to it.</summary>
        public static bool Fenlario_ConnectToFenlarioApplication(string id, string clientName) => false;

        public static void Fenlario_DisconnectFromFenlarioApplication()
        {
        }

        public static void Fenlario_SetSoftphoneReady(bool ready)
        {
        }

        public static bool Fenlario_IsSoftphoneInFocus() => false;

        public static IntPtr Fenlario_GetErrorString(ErrorStatus errorStatus) => Marshal.StringToHGlobalAnsi(errorStatus.ToString());

        public static void Fenlario_FreeString(IntPtr value)
        {
            if (value != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(value);
            }
        }

        // Nothing the stand-in hands out needs freeing: the lists, settings and button events below are never returned.
        public static void Fenlario_FreeDeviceInfo(FenlarioDeviceInfo deviceInfo)
        {
        }

        public static void Fenlario_FreeDeviceSettings(IntPtr deviceSettings)
        {
        }

        public static void Fenlario_FreeButtonEvents(IntPtr buttonEvents)
        {
        }

        public static void Fenlario_FreePairingList(IntPtr pairingList)
        {
        }

        #endregion

        #region Per device (no device is attached)

        public static bool Fenlario_IsRingerSupported(ushort deviceId) => false;

        public static bool Fenlario_IsOffHookSupported(ushort deviceId) => false;

        public static bool Fenlario_IsMuteSupported(ushort deviceId) => false;

        public static bool Fenlario_IsHoldSupported(ushort deviceId) => false;

        public static bool Fenlario_IsBusylightSupported(ushort deviceId) => false;

        public static bool Fenlario_IsOnlineSupported(ushort deviceId) => false;

        public static bool Fenlario_IsRemoteMMISupported(ushort deviceId) => false;

        public static bool Fenlario_IsPairingListSupported(ushort deviceId) => false;

        public static bool Fenlario_IsFactoryResetSupported(ushort deviceId, bool isBluetoothUi) => false;

        public static bool Fenlario_GetBusylightStatus(ushort deviceId) => false;

        public static bool Fenlario_IsLocked(ushort deviceId) => false;

        public static bool Fenlario_GetAutoPairing(ushort deviceId) => false;

        public static DeviceStatus Fenlario_GetLock(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_ReleaseLock(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_SetOffHook(ushort deviceId, bool offHook) => NoDevice;

        public static DeviceStatus Fenlario_SetOnline(ushort deviceId, bool online) => NoDevice;

        public static DeviceStatus Fenlario_SetMute(ushort deviceId, bool muted) => NoDevice;

        public static DeviceStatus Fenlario_SetRinger(ushort deviceId, bool ringing) => NoDevice;

        public static DeviceStatus Fenlario_SetHold(ushort deviceId, bool onHold) => NoDevice;

        public static DeviceStatus Fenlario_SetBusylightStatus(ushort deviceId, bool on) => NoDevice;

        public static DeviceStatus Fenlario_GetBatteryStatus(ushort deviceId, ref int batteryLevel, ref bool charging, ref bool batteryLow) => NoDevice;

        public static DeviceStatus Fenlario_GetSerialNumber(ushort deviceId, StringBuilder serialNumber, int length) => NoDevice;

        public static DeviceStatus Fenlario_GetFirmwareVersion(ushort deviceId, StringBuilder version, int length) => NoDevice;

        public static DeviceStatus Fenlario_FactoryReset(ushort deviceId, bool isBluetoothUi) => NoDevice;

        public static DeviceStatus Fenlario_SetSettings(ushort deviceId, IntPtr deviceSettings) => NoDevice;

        public static DeviceStatus Fenlario_GetButtonFocus(ushort deviceId, IntPtr buttonTakeOverEvent) => NoDevice;

        public static DeviceStatus Fenlario_ReleaseButtonFocus(ushort deviceId, IntPtr buttonTakeOverEvent) => NoDevice;

        public static DeviceStatus Fenlario_ConnectBTDevice(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_DisconnectBTDevice(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_ConnectNewDevice(ushort deviceId, IntPtr pairedDevice) => NoDevice;

        public static DeviceStatus Fenlario_ConnectPairedDevice(ushort deviceId, IntPtr pairedDevice) => NoDevice;

        public static DeviceStatus Fenlario_DisConnectPairedDevice(ushort deviceId, IntPtr pairedDevice) => NoDevice;

        public static DeviceStatus Fenlario_ClearPairedDevice(ushort deviceId, IntPtr pairedDevice) => NoDevice;

        public static DeviceStatus Fenlario_ClearPairingList(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_SetAutoPairing(ushort deviceId, bool isAuto) => NoDevice;

        public static DeviceStatus Fenlario_SetBTPairing(ushort deviceId) => NoDevice;

        public static DeviceStatus Fenlario_SearchNewDevices(ushort deviceId) => NoDevice;

        // No device, so no settings, button events, pairing list, images or connected Bluetooth device.
        public static IntPtr Fenlario_GetSettings(ushort deviceId) => IntPtr.Zero;

        public static IntPtr Fenlario_GetSupportedButtonEvents(ushort deviceId) => IntPtr.Zero;

        public static IntPtr Fenlario_GetPairingList(ushort deviceId) => IntPtr.Zero;

        public static IntPtr Fenlario_GetDeviceImagePath(ushort deviceId) => IntPtr.Zero;

        public static IntPtr Fenlario_GetDeviceImageThumbnailPath(ushort deviceId) => IntPtr.Zero;

        public static IntPtr Fenlario_GetConnectedBTDeviceName(ushort deviceId) => IntPtr.Zero;

        #endregion
    }
}
