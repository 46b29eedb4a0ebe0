/*
 * Adds, checks and removes one named value under the Windows Run key. The key is under
 * HKEY_LOCAL_MACHINE when allUsers is set, else under HKEY_CURRENT_USER. The value holds the
 * executable path wrapped in double quotes, and the check counts only a value that matches that
 * quoted path exactly.
 */
namespace Tallavel.Access.Utilities.Autostart
{
    using Microsoft.Win32;

    /// <summary>
    /// Starts a program with Windows through the Run key of the user, or of all users.
    /// </summary>
    public class AutostartManager
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private readonly string appName_;
        private readonly string exePath_;
        private readonly bool allUsers_;

        public AutostartManager(string appName, string exePath, bool allUsers)
        {
            appName_ = appName;
            exePath_ = exePath;
            allUsers_ = allUsers;
        }

        public bool IsAutostartEnabled()
        {
            using (var key = OpenRunKey(false))
            {
                return key?.GetValue(appName_) is string value && value == Quoted;
            }
        }

        public void EnableAutostart()
        {
            using (var key = OpenRunKey(true))
            {
                key.SetValue(appName_, Quoted);
            }
        }

        public void DisableAutostart()
        {
            using (var key = OpenRunKey(true))
            {
                // Passing false makes deleting an absent value do nothing instead of throwing.
                key.DeleteValue(appName_, false);
            }
        }

        private string Quoted => "\"" + exePath_ + "\"";

        private RegistryKey OpenRunKey(bool writable)
        {
            var root = allUsers_ ? Registry.LocalMachine : Registry.CurrentUser;
            // When writing, CreateSubKey makes the Run key if it is missing. When reading,
            // OpenSubKey returns null for a missing key, which IsAutostartEnabled reports as
            // disabled.
            return writable ? root.CreateSubKey(RunKey) : root.OpenSubKey(RunKey);
        }
    }
}
