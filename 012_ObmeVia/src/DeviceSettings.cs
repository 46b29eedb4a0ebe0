/*
 * Moves device settings, configurable-button events and the Bluetooth pairing list between managed
 * objects and the native Fenlario SDK. Read methods copy a header struct from a pointer the SDK
 * returns, then walk each contiguous native array by adding the marshalled struct size to a
 * cursor, building managed objects as they go; the SDK pointer is passed to the matching
 * Fenlario_Free call in a finally block. Write methods allocate unmanaged memory, marshal structs
 * into it, call the SDK, and free every allocation in a finally block. Failures are rethrown as a
 * plain Exception naming the operation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

namespace ObmeVia
{   
    /// <summary>
    /// Device Settings class will be used to update or read settings from the device.
    /// </summary>
    class DeviceSettings
    {
        /// <summary>
        /// Read device settings information.
        /// Calls Fenlario_GetSettings() in the native SDK.
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="error">Error status.</param>
        /// <returns>Return list of settings from device.</returns>
        internal static List<ISetting> ReadSettingsFromDevice(UInt16 deviceId, string filePath, SettingsMode mode, string authorizationToken, string configurationId, ref ErrorStatus error)
        {
            List<ISetting> settingsList = new List<ISetting>();
            // Stays zero unless the SDK is queried below; the zero check then skips all parsing.
            IntPtr deviceSettingsInIntPtr = IntPtr.Zero;

            try
            {
                // The SDK is queried only when mode is None. For any other mode the pointer stays
                // zero, nothing is parsed, the error out-parameter keeps its incoming value and an
                // empty list is returned.
                if (SettingsMode.None == mode)
                {
                    deviceSettingsInIntPtr = Native.Fenlario_GetSettings(deviceId);
                }

                if (deviceSettingsInIntPtr != IntPtr.Zero)
                {
                    // Copies the header: error status, SettingCount and a pointer to the first
                    // SettingInfo. The error out-parameter is assigned only on this path.
                    Native.DeviceSettings deviceSettings = Marshal.PtrToStructure<Native.DeviceSettings>(deviceSettingsInIntPtr);
                    error = deviceSettings.errorStatus;
                    Native.SettingDetails[] settingDetailsInStruct = new Native.SettingDetails[deviceSettings.SettingCount];

                    // Sizes are measured once and used as strides for the cursor pointers below.
                    // They must match the native layout, or every element after the first is read
                    // from the wrong offset.
                    int structSizeSettingInfo = Marshal.SizeOf<Native.SettingInfo>();
                    int structSizeListKeyValue = Marshal.SizeOf<Native.ListKeyValue>();
                    int structSizeDependencySetting = Marshal.SizeOf<Native.DependencySetting>();

                    // deviceSettings.SettingInfos acts as a cursor. Each pass reads the struct it
                    // points at, and the end of the pass moves it one SettingInfo forward. With
                    // SettingCount 3 and stride s, reads happen at p, p+s and p+2s. Only the local
                    // copy moves, so deviceSettingsInIntPtr still holds the pointer that is freed
                    // later.
                    for (int index = 0; index < deviceSettings.SettingCount; index++)
                    {
                        Setting setting = new Setting();
                        settingDetailsInStruct[index].SettingInfo = Marshal.PtrToStructure<Native.SettingInfo>(deviceSettings.SettingInfos);

                        setting.Guid = settingDetailsInStruct[index].SettingInfo.Guid;
                        setting.SettingName = settingDetailsInStruct[index].SettingInfo.SettingName;
                        setting.HelpText = settingDetailsInStruct[index].SettingInfo.HelpText;
                        setting.ControlType = settingDetailsInStruct[index].SettingInfo.CntrlType;
                        setting.SettingDataType = settingDetailsInStruct[index].SettingInfo.SettingDataType;
                        // GroupGuid is not read from the native struct. Each setting gets a
                        // freshly generated upper-case GUID, so settings sharing a GroupName still
                        // get different GroupGuid values, and the value changes on every read.
                        setting.GroupGuid = Guid.NewGuid().ToString().ToUpper();
                        setting.GroupName = settingDetailsInStruct[index].SettingInfo.GroupName;
                        setting.GroupHelpText = settingDetailsInStruct[index].SettingInfo.GroupHelpText;
                        setting.IsDeviceRestartRequired = settingDetailsInStruct[index].SettingInfo.IsDeviceRestart;
                        setting.IsWirelessConnected = settingDetailsInStruct[index].SettingInfo.IsWirelessConnect;
                        setting.IsPcSetting = settingDetailsInStruct[index].SettingInfo.IsPCsetting;
                        setting.IsDepedentSettingSupported = settingDetailsInStruct[index].SettingInfo.IsDepedentsetting;
                        setting.IsValidationSupported = settingDetailsInStruct[index].SettingInfo.IsValidationSupport;

                        // PC settings keep only the descriptive fields copied above. Their list
                        // values, dependent default, current value and validation rules are not
                        // read.
                        if (!settingDetailsInStruct[index].SettingInfo.IsPCsetting)
                        {
                            // ListSize of zero leaves SettingValues unassigned rather than an
                            // empty list.
                            if (settingDetailsInStruct[index].SettingInfo.ListSize > 0)
                            {
                                setting.SettingValues = new List<ISettingValues>();
                                for (int subInIndex = 0; subInIndex < settingDetailsInStruct[index].SettingInfo.ListSize; subInIndex++)
                                {
                                    SettingValues settingValue = new SettingValues();
                                    // Same cursor pattern one level down: read the ListKeyValue at
                                    // the cursor, then move the copy held in
                                    // settingDetailsInStruct one ListKeyValue forward before the
                                    // element's fields are used.
                                    Native.ListKeyValue listKeyValue = Marshal.PtrToStructure<Native.ListKeyValue>(settingDetailsInStruct[index].SettingInfo.ListKeyValues);

                                    // On a 64-bit process the address is widened with ToInt64, and
                                    // on a 32-bit process with ToInt32. The sum is formed at the
                                    // process's pointer width before being cast back to IntPtr.
                                    if (Environment.Is64BitProcess)
                                    {
                                        settingDetailsInStruct[index].SettingInfo.ListKeyValues = (IntPtr)(settingDetailsInStruct[index].SettingInfo.ListKeyValues.ToInt64() + structSizeListKeyValue);
                                    }
                                    else
                                    {
                                        settingDetailsInStruct[index].SettingInfo.ListKeyValues = (IntPtr)(settingDetailsInStruct[index].SettingInfo.ListKeyValues.ToInt32() + structSizeListKeyValue);
                                    }
                                    settingValue.Key = listKeyValue.Key;
                                    // Value points at an ANSI string, which is copied into a
                                    // managed string here. Key and DependentCount are plain
                                    // numbers.
                                    settingValue.Value = Marshal.PtrToStringAnsi(listKeyValue.Value);
                                    settingValue.DependentCount = listKeyValue.DependentCount;

                                    // Dependencies are read only when this pointer is non-zero,
                                    // and then exactly DependentCount entries are taken. Here the
                                    // cursor is the field of the local listKeyValue copy, advanced
                                    // with the IntPtr plus int operator.
                                    if (listKeyValue.DependencySeting != IntPtr.Zero)
                                    {
                                        settingValue.DependencySettings = new List<IDependencySetting>();
                                        for (int j = 0; j < settingValue.DependentCount; j++)
                                        {
                                            DependencySetting dependencyInfo = new DependencySetting();

                                            Native.DependencySetting dependencySetting = Marshal.PtrToStructure<Native.DependencySetting>(listKeyValue.DependencySeting);
                                            listKeyValue.DependencySeting = listKeyValue.DependencySeting + structSizeDependencySetting;

                                            dependencyInfo.EnableFlag = dependencySetting.EnableFlag;
                                            dependencyInfo.Guid = dependencySetting.Guid;

                                            settingValue.DependencySettings.Add(dependencyInfo);
                                        }
                                    }
                                    setting.SettingValues.Add(settingValue);
                                }
                            }

                            if (settingDetailsInStruct[index].SettingInfo.DependentDefaultValue != IntPtr.Zero)
                            {
                                // Only the first byte behind the pointer is read and formatted in
                                // decimal; byte 0x01 gives "1". The result is stored on both the
                                // detail struct and the setting.
                                byte[] defaultValueByte = new byte[1];
                                Marshal.Copy(settingDetailsInStruct[index].SettingInfo.DependentDefaultValue, defaultValueByte, 0, 1);
                                settingDetailsInStruct[index].DependentDefaultValue = setting.DependentSettingDefaultValue = defaultValueByte[0].ToString();
                            }

                            // For a data type other than Byte or String, the detail's CurrentValue
                            // stays null, and null is what the setting receives.
                            if (settingDetailsInStruct[index].SettingInfo.CurrentValue != IntPtr.Zero)
                            {
                                if (settingDetailsInStruct[index].SettingInfo.SettingDataType == DataType.Byte)
                                {
                                    // A Byte value is one byte shown in decimal, so 0x0A becomes
                                    // "10".
                                    byte[] currentValueByte = new byte[1];
                                    Marshal.Copy(settingDetailsInStruct[index].SettingInfo.CurrentValue, currentValueByte, 0, 1);
                                    settingDetailsInStruct[index].CurrentValue = Convert.ToString(currentValueByte[0]);
                                }
                                else if (settingDetailsInStruct[index].SettingInfo.SettingDataType == DataType.String)
                                {
                                    // Raw bytes up to the terminating zero are read one char per
                                    // byte, then passed through Utf8ToUtf16. Any null
                                    // characters left afterwards are trimmed from both ends.
                                    int rawLength = 0;
                                    // Counts bytes up to the first zero, so rawLength excludes the
                                    // terminator, and a leading zero yields an empty string.
                                    while (Marshal.ReadByte(settingDetailsInStruct[index].SettingInfo.CurrentValue, rawLength) != 0)
                                    {
                                        rawLength++;
                                    }
                                    byte[] rawBytes = new byte[rawLength];
                                    Marshal.Copy(settingDetailsInStruct[index].SettingInfo.CurrentValue, rawBytes, 0, rawLength);
                                    // Example: the UTF-8 bytes C3 A9 become the chars U+00C3
                                    // U+00A9, and Utf8ToUtf16 turns them back into those bytes and
                                    // decodes them as "é".
                                    string rawText = new string(rawBytes.Select(b => (char)b).ToArray());
                                    settingDetailsInStruct[index].CurrentValue = DeviceSettings.Utf8ToUtf16(rawText);
                                    settingDetailsInStruct[index].CurrentValue = settingDetailsInStruct[index].CurrentValue.TrimEnd('\0').Trim('\0');
                                }
                                setting.CurrentValue = settingDetailsInStruct[index].CurrentValue;
                            }

                            if (settingDetailsInStruct[index].SettingInfo.IsValidationSupport)
                            {
                                // ValidationRules is dereferenced only when IsValidationSupport is
                                // set. One ValidationRule struct is copied, and its four fields
                                // move into a managed Validations object.
                                Native.ValidationRule validation = Marshal.PtrToStructure<Native.ValidationRule>(settingDetailsInStruct[index].SettingInfo.ValidationRules);
                                settingDetailsInStruct[index].ValidationRule = validation;
                                setting.ValidationRules = new Validations()
                                {
                                    MinLength = validation.MinLength,
                                    MaxLength = validation.MaxLength,
                                    RegexExp = validation.RegexExp,
                                    ErrorMessage = validation.ErrorMessage
                                };
                            }
                        }

                        // The SettingInfo cursor advances for PC settings too, which keeps the
                        // next pass aligned with the next array element.
                        if (Environment.Is64BitProcess)
                        {
                            deviceSettings.SettingInfos = (IntPtr)(deviceSettings.SettingInfos.ToInt64() + structSizeSettingInfo);
                        }
                        else
                        {
                            deviceSettings.SettingInfos = (IntPtr)(deviceSettings.SettingInfos.ToInt32() + structSizeSettingInfo);
                        }
                        // Settings are appended in native array order, so the list order matches
                        // the SDK's order.
                        settingsList.Add(setting);
                    }

                }
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception carrying only the inner message text, so callers
                // cannot catch by the original exception type.
                settingsList = null;
                throw new Exception(string.Format("Exception while reading settings from device: {0}", e.Message));
            }
            finally
            {
                // Runs after a successful parse and after a failure alike, passing the SDK pointer
                // to Fenlario_FreeDeviceSettings. The objects built above hold managed values, not
                // pointers into that buffer.
                Native.Fenlario_FreeDeviceSettings(deviceSettingsInIntPtr);
            }

            return settingsList;
        }

        /// <summary>
        /// Apply or update settings in the device.
        /// Calls Fenlario_SetSettings() of native SDK.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        /// <param name="settings">List of settings.</param>
        /// <returns>Returns device status.</returns>
        internal static DeviceStatus UpdateSettingsToDevice(UInt16 deviceId, List<ISetting> settings)
        {
            DeviceStatus deviceStatus = DeviceStatus.NoInformation;
            Native.DeviceSettings deviceSettings;
            deviceSettings = new Native.DeviceSettings();

            int structSizeSettingInfo = Marshal.SizeOf<Native.SettingInfo>();
            // Three kinds of unmanaged memory are used: the DeviceSettings header, one SettingInfo
            // array of settings.Count slots, and one value buffer per setting. All of them are
            // freed in the finally block.
            IntPtr deviceSettingsIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.DeviceSettings>());

            // Managed mirror of the native array, kept so the finally block can find each
            // per-setting value buffer. Entries not reached before a failure keep a zero
            // CurrentValue, which FreeHGlobal treats as nothing to free.
            Native.SettingInfo[] settingInfo = new Native.SettingInfo[settings.Count];
            IntPtr settingInfoIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.SettingInfo>() * settings.Count);
            int index = 0;
            try
            {
                foreach (ISetting setting in settings)
                {
                    settingInfo[index] = new Native.SettingInfo();
                    settingInfo[index].Guid = setting.Guid;

                    byte[] settingDataValue = null;
                    if (setting.SettingDataType == DataType.Byte)
                    {
                        // A Byte setting sends one byte parsed from CurrentValue. Convert.ToByte
                        // throws for text outside 0 to 255, such as "300", and the catch below
                        // rewraps that.
                        settingDataValue = new byte[] { Convert.ToByte(setting.CurrentValue) };
                    }
                    else if (setting.SettingDataType == DataType.String)
                    {
                        byte[] data = new byte[0];
                        if ((ControlType.TextBox == setting.ControlType) || (ControlType.Button == setting.ControlType))
                        {
                            // Text and button values are sent as UTF-8 with an explicit zero
                            // terminator, so "ab" becomes the three bytes 61 62 00.
                            data = System.Text.Encoding.UTF8.GetBytes(setting.CurrentValue + "\0");
                        }
                        else if ((ControlType.ComboBox == setting.ControlType) || (ControlType.DropDown == setting.ControlType))
                        {
                            // List selections send CurrentValue as a 16-bit number in big-endian
                            // order. "258" is 0x0102, which BitConverter gives as 02 01 on a
                            // little-endian machine, and the reversal yields 01 02.
                            data = BitConverter.GetBytes(Convert.ToInt16(setting.CurrentValue));
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(data);
                        }
                        settingDataValue = (from d in data
                                            select d).ToArray();
                    }

                    // Marshal.SizeOf of a byte is 1, so size equals the byte count. The buffer is
                    // filled and its pointer stored in the SettingInfo before the struct is
                    // written to its slot at index times the struct size.
                    int size = Marshal.SizeOf(settingDataValue[0]) * settingDataValue.Length;
                    settingInfo[index].CurrentValue = Marshal.AllocHGlobal(size);
                    Marshal.Copy(settingDataValue, 0, settingInfo[index].CurrentValue, settingDataValue.Length);
                    // fDeleteOld is false because the slot is freshly allocated memory with no
                    // earlier structure whose contents need releasing.
                    Marshal.StructureToPtr(settingInfo[index], settingInfoIntPtr + index * structSizeSettingInfo, false);
                    ++index;
                }

                // The header is written only after every slot is filled. It gives the count and
                // the array pointer, and the SDK receives only the header pointer.
                deviceSettings.SettingCount = (uint)settings.Count;
                deviceSettings.SettingInfos = settingInfoIntPtr;
                Marshal.StructureToPtr(deviceSettings, deviceSettingsIntPtr, false);

                // The SDK status is returned unchanged; this method makes no exception check on
                // it.
                deviceStatus = Native.Fenlario_SetSettings(deviceId, deviceSettingsIntPtr);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Exception while applying settings to the device: {0}", e.Message));
            }
            finally
            {
                foreach (Native.SettingInfo info in settingInfo)
                {
                    Marshal.FreeHGlobal(info.CurrentValue);
                }
                // Per-setting buffers are freed first, using pointers from the managed mirror,
                // then the array and the header.
                Marshal.FreeHGlobal(settingInfoIntPtr);
                Marshal.FreeHGlobal(deviceSettingsIntPtr);
            }
            return deviceStatus;
        }

        /// <summary>
        /// Convert string from utf8 format  to utf16 format.
        /// </summary>
        /// <param name="utf8String">string.</param>
        /// <returns>return string in utf16 format.</returns>
        private static string Utf8ToUtf16(string utf8String)
        {
            // Each char is cast to a byte, which keeps only its low 8 bits; that matches the
            // one-char-per-byte strings built in ReadSettingsFromDevice. Zero bytes are dropped,
            // and the rest is decoded as UTF-8, where invalid sequences become the replacement
            // character.
            var data = new List<byte>(utf8String.Length);

            foreach (byte item in utf8String)
            {
                if (item != 0x00)
                {
                    data.Add(item);
                }
            }
            return System.Text.Encoding.UTF8.GetString(data.ToArray());
        }

        /// <summary>
        /// Read settings of remote mmi supported by the device.
        /// </summary>
        /// <param name="deviceId">Device id</param>
        /// <returns>Returns list of configurable buttons supported by the device.</returns>
        internal static List<IConfigurableButton> ReadRemoteMmiSettings(UInt16 deviceId)
        {
            List<IConfigurableButton> settingsList = new List<IConfigurableButton>();
            IntPtr remoteMmiSettingsInIntPtr = IntPtr.Zero;

            try
            {
                // The returned header holds ButtonEventCount and a cursor into a contiguous
                // ButtonTakeOverEventInfo array. Each info in turn points at its own array of
                // ButtonTakeOverEventType key/value pairs.
                remoteMmiSettingsInIntPtr = Native.Fenlario_GetSupportedButtonEvents(deviceId);

                if (remoteMmiSettingsInIntPtr != IntPtr.Zero)
                {
                    Native.ButtonTakeOverEvent buttonTakeOverEvent = Marshal.PtrToStructure<Native.ButtonTakeOverEvent>(remoteMmiSettingsInIntPtr);
                    Native.ButtonTakeOverEventInfo[] buttonTakeOverEventInfo = new Native.ButtonTakeOverEventInfo[buttonTakeOverEvent.ButtonEventCount];

                    int structSizeButtonTakeOverEventInfo = Marshal.SizeOf<Native.ButtonTakeOverEventInfo>();
                    int structSizeButtonTakeOverEventType = Marshal.SizeOf<Native.ButtonTakeOverEventType>();

                    for (int ButtonEventCountIndex = 0; ButtonEventCountIndex < buttonTakeOverEvent.ButtonEventCount; ButtonEventCountIndex++)
                    {
                        ConfigurableButton configurableButtons = new ConfigurableButton();
                        buttonTakeOverEventInfo[ButtonEventCountIndex] = Marshal.PtrToStructure<Native.ButtonTakeOverEventInfo>(buttonTakeOverEvent.buttonTakeOverEventInfo);

                        // The button's Name comes from ButtonTypeValue and its Id from
                        // ButtonTypeKey.
                        configurableButtons.Name = buttonTakeOverEventInfo[ButtonEventCountIndex].ButtonTypeValue;
                        configurableButtons.Id = buttonTakeOverEventInfo[ButtonEventCountIndex].ButtonTypeKey;

                        // Actions is assigned only when the info has an action array; otherwise it
                        // is left untouched.
                        if (buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType != IntPtr.Zero)
                        {
                            configurableButtons.Actions = new Dictionary<int, string>();

                            Native.ButtonTakeOverEventType[] buttonTakeOverEventType = new Native.ButtonTakeOverEventType[buttonTakeOverEventInfo[ButtonEventCountIndex].ButtonEventTypeSize];

                            for (int ButtonEventTypeIndex = 0; ButtonEventTypeIndex < buttonTakeOverEventInfo[ButtonEventCountIndex].ButtonEventTypeSize; ButtonEventTypeIndex++)
                            {
                                buttonTakeOverEventType[ButtonEventTypeIndex] = Marshal.PtrToStructure<Native.ButtonTakeOverEventType>(buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType);

                                // Dictionary.Add throws on a repeated Key. The catch below turns
                                // that into the general exception, so no list is returned.
                                configurableButtons.Actions.Add(buttonTakeOverEventType[ButtonEventTypeIndex].Key, buttonTakeOverEventType[ButtonEventTypeIndex].Value);

                                // The inner cursor is a field of this button's struct copy, so
                                // advancing it leaves the outer cursor untouched.
                                if (Environment.Is64BitProcess)
                                {
                                    buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType = (IntPtr)(buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType.ToInt64() + structSizeButtonTakeOverEventType);
                                }
                                else
                                {
                                    buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType = (IntPtr)(buttonTakeOverEventInfo[ButtonEventCountIndex].buttonTakeOverEventType.ToInt32() + structSizeButtonTakeOverEventType);
                                }
                            }
                        }
                        settingsList.Add(configurableButtons);

                        // The outer cursor moves one ButtonTakeOverEventInfo forward only after
                        // the button has been added.
                        if (Environment.Is64BitProcess)
                        {
                            buttonTakeOverEvent.buttonTakeOverEventInfo = (IntPtr)(buttonTakeOverEvent.buttonTakeOverEventInfo.ToInt64() + structSizeButtonTakeOverEventInfo);
                        }
                        else
                        {
                            buttonTakeOverEvent.buttonTakeOverEventInfo = (IntPtr)(buttonTakeOverEvent.buttonTakeOverEventInfo.ToInt32() + structSizeButtonTakeOverEventInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                settingsList = null;
                throw new Exception(string.Format("Exception while Read Remote MMI Settings: {0}", e.Message));
            }
            finally
            {
                // The SDK pointer is passed to Fenlario_FreeButtonEvents after success and after
                // failure alike.
                Native.Fenlario_FreeButtonEvents(remoteMmiSettingsInIntPtr);
            }

            return settingsList;
        }

        /// <summary>
        /// Attempts to get or release remote mmi supported by the device.
        /// </summary>
        /// <param name="deviceId">Device id</param>
        /// <param name="configurableButtons">List of configurable buttons supported by the device.</param>
        /// <returns> Device status whether the action is success or fail.</returns>
        internal static DeviceStatus UpdateOrClearButtonFocus(UInt16 deviceId, bool isUpdateButtonFocus, List<IConfigurableButton> configurableButtons)
        {
            DeviceStatus deviceStatus = DeviceStatus.DeviceUnknown;
            Native.ButtonTakeOverEvent buttonTakeOverEvent;
            buttonTakeOverEvent = new Native.ButtonTakeOverEvent();

            int structSizeButtonTakeOverEvent = Marshal.SizeOf<Native.ButtonTakeOverEvent>();
            IntPtr buttonTakeOverEventIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.ButtonTakeOverEvent>());

            int structSizeButtonTakeOverEventInfo = Marshal.SizeOf<Native.ButtonTakeOverEventInfo>();
            Native.ButtonTakeOverEventInfo[] configInfo = new Native.ButtonTakeOverEventInfo[configurableButtons.Count];
            // Holds one ButtonTakeOverEventInfo slot per requested button, laid out contiguously
            // for the SDK.
            IntPtr configInfoIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.ButtonTakeOverEventInfo>() * configurableButtons.Count);

            try
            {
                for (int index = 0; index < configurableButtons.Count; index++)
                {
                    configInfo[index].ButtonTypeKey = (ushort)(configurableButtons[index].Id);

                    Native.ButtonTakeOverEventType buttonTypeValue;
                    buttonTypeValue = new Native.ButtonTakeOverEventType();

                    // Only the first enumerated entry of each button's Actions is sent, as a
                    // single ButtonTakeOverEventType with just Key set. Actions must hold at least
                    // one entry, or ElementAt throws.
                    buttonTypeValue.Key = (UInt16)configurableButtons[index].Actions.ElementAt(0).Key;

                    // A one-element action buffer per button. Its pointer is kept in configInfo so
                    // the finally block can free it.
                    configInfo[index].buttonTakeOverEventType = Marshal.AllocHGlobal(Marshal.SizeOf<Native.ButtonTakeOverEventType>());
                    Marshal.StructureToPtr(buttonTypeValue, configInfo[index].buttonTakeOverEventType, false);

                    Marshal.StructureToPtr(configInfo[index], configInfoIntPtr + index * structSizeButtonTakeOverEventInfo, false);
                }

                buttonTakeOverEvent.ButtonEventCount = configurableButtons.Count;
                buttonTakeOverEvent.buttonTakeOverEventInfo = configInfoIntPtr;
                Marshal.StructureToPtr(buttonTakeOverEvent, buttonTakeOverEventIntPtr, false);

                // true asks the SDK to take focus of the listed buttons and false releases it;
                // both calls receive the same header.
                if (isUpdateButtonFocus)
                {
                    deviceStatus = Native.Fenlario_GetButtonFocus(deviceId, buttonTakeOverEventIntPtr);
                }
                else
                {
                    deviceStatus = Native.Fenlario_ReleaseButtonFocus(deviceId, buttonTakeOverEventIntPtr);
                }
                // The status goes to Device.CheckDeviceStatusForExceptions before it is returned,
                // and anything that call throws is rewrapped by the catch below.
                Device.CheckDeviceStatusForExceptions(deviceStatus);

            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Exception while Update / Clear ButtonFocus: {0}", e.Message));
            }
            finally
            {
                // configInfo entries not reached before a failure hold a zero pointer here.
                foreach (Native.ButtonTakeOverEventInfo info in configInfo)
                {
                    Marshal.FreeHGlobal(info.buttonTakeOverEventType);
                }
                Marshal.FreeHGlobal(configInfoIntPtr);
                Marshal.FreeHGlobal(buttonTakeOverEventIntPtr);
            }
            return deviceStatus;
        }

        /// <summary>
        /// Read pairing List on the speaker.
        /// </summary>
        /// <param name="deviceId">Device id</param>
        /// <returns>List of pairing Devices available on the speaker.</returns>
        internal static List<IBluetoothDevice> GetPairingList(UInt16 deviceId)
        {
            var devices = new List<IBluetoothDevice>();
            IntPtr FenlarioPairingInfoInIntPtr = IntPtr.Zero;

            try
            {
                // The header holds PairedDeviceCount and a PairedDeviceInfo cursor into a
                // contiguous FenlarioPairedDevice array, walked like the other read methods.
                FenlarioPairingInfoInIntPtr = Native.Fenlario_GetPairingList(deviceId);
                if (FenlarioPairingInfoInIntPtr != IntPtr.Zero)
                {
                    Native.FenlarioPairingList FenlarioPairingList = Marshal.PtrToStructure<Native.FenlarioPairingList>(FenlarioPairingInfoInIntPtr);
                    Native.FenlarioPairedDevice[] FenlarioPairedDeviceStruct = new Native.FenlarioPairedDevice[FenlarioPairingList.PairedDeviceCount];

                    int structSizeFenlarioPairedDevice = Marshal.SizeOf<Native.FenlarioPairedDevice>();
                    for (int index = 0; index < Convert.ToInt32(FenlarioPairingList.PairedDeviceCount); index++)
                    {
                        FenlarioPairedDeviceStruct[index] = Marshal.PtrToStructure<Native.FenlarioPairedDevice>(FenlarioPairingList.PairedDeviceInfo);

                        if (Environment.Is64BitProcess)
                        {
                            FenlarioPairingList.PairedDeviceInfo = (IntPtr)(FenlarioPairingList.PairedDeviceInfo.ToInt64() + structSizeFenlarioPairedDevice);
                        }
                        else
                        {
                            FenlarioPairingList.PairedDeviceInfo = (IntPtr)(FenlarioPairingList.PairedDeviceInfo.ToInt32() + structSizeFenlarioPairedDevice);
                        }

                        // Each entry becomes a BluetoothDevice with its address and name copied
                        // into managed properties.
                        devices.Add(new BluetoothDevice
                        {
                            BluetoothAddress = FenlarioPairedDeviceStruct[index].DeviceBTAddr,
                            Name = FenlarioPairedDeviceStruct[index].DeviceName
                        });
                    }
                }
            }
            catch (Exception e)
            {
                devices = null;
                throw new Exception(string.Format("Exception while Read Pairing List: {0}", e.Message));
            }
            finally
            {
                // The SDK pointer is passed to Fenlario_FreePairingList after success and after
                // failure alike.
                Native.Fenlario_FreePairingList(FenlarioPairingInfoInIntPtr);
            }

            return devices;
        }
    }
}
