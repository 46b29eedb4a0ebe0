/*
 * One selectable option of a setting: an integer key, a display string and dependent settings.
 */
namespace ObmeVia
{
    using System.Collections.Generic;

    public interface ISettingValues
    {
        int Key { get; }
        string Value { get; }
        int DependentCount { get; }
        List<IDependencySetting> DependencySettings { get; }
    }
}
