/*
 * Holds application-wide paths and settings. These cover where the running code lives, the
 * per-user data folder, the database, log and branding files under that folder, the parsed command
 * line and the SIP log level. The data folder is built from AppType on first use and then cached.
 * From then on, the database, log folder and branding paths all follow the AppType in effect at
 * that first call.
 */
using System;
using System.IO;
using System.Reflection;
using Tallavel.Access.Utilities;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    public class AppCommons
    {
        private const string BrandFilename = "branding.png";

        public AppCommons()
        {
            // ExecutingFolder comes from this assembly's CodeBase, while Executable is the entry
            // assembly's file, so the two can point to different folders.
            ExecutingFolder = GetAssemblyDirectory();
            Executable = Assembly.GetEntryAssembly().Location;
        }

        public AppType AppType { get; set; } = AppType.Asht;

        public string ApplicationName => AppType == AppType.Asht
            ? "Tallavel ASHT 170"
            : "Tallavel ASC 170";

        public string ExecutingFolder { get; set; }
        public string Executable { get; }
        public string LocalDatabasePath => Path.Combine(GetLocalDataFolder(), "TallavelAccess.db");
        public CommandLineArguments CommandLine { get; set; } = new();

        public string SipStackLogFolder
        {
            get
            {
                // Built on first read and kept, giving the data folder plus log\sip.
                if (string.IsNullOrEmpty(sipStackLogFolder_))
                {
                    sipStackLogFolder_ = Path.Combine(GetLocalDataFolder(), "log", "sip");
                }

                return sipStackLogFolder_;
            }
        }

        public SipLogLevel SipLogLevel { get; private set; }

        public string BrandingUri
        {
            get
            {
                var folder = GetLocalDataFolder();

                if (string.IsNullOrEmpty(folder))
                {
                    return string.Empty;
                }

                var filename = Path.Combine(folder, BrandFilename);

                // An empty string means no branding image, both when the data folder is unknown
                // and when the file is absent.
                if (File.Exists(filename) == false)
                {
                    return string.Empty;
                }

                return filename;
            }
        }

        public bool EnableExpertSettings => CommandLine.EnableExpertMode;

        public string GetLocalDataFolder()
        {
            if (string.IsNullOrEmpty(localDataFolderPath_) == false)
            {
                return localDataFolderPath_;
            }

            var localApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Cached from here on, so changing AppType after the first call leaves this path as it
            // was; the backslash in the relative part creates two nested folders under the local
            // application data folder.
            localDataFolderPath_ = Path.Combine(localApplicationDataFolder, $@"Tallavel\{(AppType == AppType.Asht ? "ASHT" : "ASC")} 170");

            return localDataFolderPath_;
        }

        public void SetSipLogLevel(string settingsLogLevel)
        {
            // Parsing ignores case, so "info" and "INFO" both match; null, empty or unknown text
            // falls back to Info.
            if (Enum.TryParse(settingsLogLevel, true, out SipLogLevel result))
            {
                SipLogLevel = result;

                return;
            }

            SipLogLevel = SipLogLevel.Info;
        }

        #region implementation

        private string GetAssemblyDirectory()
        {
            var codeBase = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var path = Uri.UnescapeDataString(codeBase.Path);
            return Path.GetDirectoryName(path);
        }

        private string localDataFolderPath_;
        private string sipStackLogFolder_;

        #endregion
    }
}
