/*
 * Property holder for one device setting. ReadSettingsFromDevice fills these properties from the
 * native SettingInfo, and UpdateSettingsToDevice reads Guid, SettingDataType, ControlType and
 * CurrentValue from ISetting values to build the native write request.
 */
using System.Collections.Generic;

namespace ObmeVia
{
    /// <summary>
    /// This class provides the properties to update the settings to the device.
    /// </summary>
    internal class Setting : ISetting
    {
        /// <summary>
        /// Guid has an internal setter, so code outside this assembly can read it but not change
        /// it.
        /// </summary>
        public string Guid { get; internal set; }
        public string SettingName { get; set; }
        public string HelpText { get; set; }
        public ControlType ControlType { get; set; }
        public DataType SettingDataType { get; set; }
        public string GroupGuid { get; set; }
        public string GroupName { get; set; }
        public string GroupHelpText { get; set; }
        public bool IsDeviceRestartRequired { get; set; }
        public bool IsWirelessConnected { get; set; }
        public bool IsPcSetting { get; set; }
        public bool IsDepedentSettingSupported { get; set; }
        public string DependentSettingDefaultValue { get; set; }
        public List<ISettingValues> SettingValues { get; set; }
        public string CurrentValue { get; set; }
        public bool IsValidationSupported { get; set; }
        public IValidations ValidationRules { get; set; }
    }
}
