/*
 * Reads a list of settings and writes a list back, returning a DeviceStatus.
 */
namespace ObmeVia
{
    using System.Collections.Generic;

    public interface ISettings
    {
        List<ISetting> GetSettings();
        DeviceStatus SetSettings(List<ISetting> settings);
    }
}
