/*
 * Plain values for the user section that SettingsHandler stores in UserSettings.json; both update
 * timestamps start at DateTime.MinValue and the hold-back time starts at 7.
 */
using System;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    public class UserSettings
    {
        public bool StartWithFavorites { get; set; }

        public DateTime LastCallHistoryUpdate { get; set; } = DateTime.MinValue;

        public DateTime LastVoicemailUpdate { get; set; } = DateTime.MinValue;

        public int LocalFilesHoldBackTime { get; set; } = 7;
    }
}
