/*
 * Exposes five settings groups as read-only properties. Each group can be loaded or saved alone
 * with an AvailableSetting, or all together with LoadAll and SaveAll. GetTelephonyDevice reports
 * success as a bool and returns the device through its out parameter.
 */
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    public interface ISettingsHandler
    {
        AudioSettings AudioSettings { get; }

        ApplicationSettings ApplicationSettings { get; }

        TelephonySettings TelephonySettings { get; }

        VideoSettings VideoSettings { get; }

        UserSettings UserSettings { get; }

        int SizeWidth { get; set; }

        void LoadAll();

        void SaveAll();

        void Load(AvailableSetting setting);

        void Save(AvailableSetting setting);

        bool GetTelephonyDevice(bool getCaptureDevice, out AudioHandling.TelephonyDevice telephonyDevice);

        void DisplaySystemData();
    }
}
