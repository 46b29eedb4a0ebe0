/*
 * Describes one configurable setting: its identity, help text, group, control and data types,
 * flags, allowed values and optional validation rules.
 */
namespace ObmeVia
{
    using System.Collections.Generic;

    public interface ISetting
    {
        string Guid { get; }
        string SettingName { get; }
        string HelpText { get; }
        ControlType ControlType { get; }
        DataType SettingDataType { get; }
        string GroupGuid { get; }
        string GroupName { get; }
        string GroupHelpText { get; }
        bool IsDeviceRestartRequired { get; }
        bool IsWirelessConnected { get; }
        bool IsPcSetting { get; }
        bool IsDepedentSettingSupported { get; }
        string DependentSettingDefaultValue { get; }
        List<ISettingValues> SettingValues { get; }
        /// <summary>
        /// The only writable member; it holds the value as a string whatever SettingDataType says.
        /// </summary>
        string CurrentValue { get; set; }
        bool IsValidationSupported { get; }
        IValidations ValidationRules { get; }
    }
}
