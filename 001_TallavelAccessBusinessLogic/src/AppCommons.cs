/*
 * Holds application-wide settings and paths, shared as one instance through its singleton binding.
 * ApplicationType picks the GUID and the display name. Through Globals.GetLocalDataFolder it also
 * picks the data folder that holds the database and the branding image. Any value other than the
 * two known types falls back to the Asht choices. The constructor captures the executing
 * assembly's folder and the entry assembly's path once.
 */
using Tallavel.Access.BusinessLogic.Other;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Tallavel.Access.BusinessLogic
{
    /// <summary>
    /// Important static en global settings
    /// </summary>
    public class AppCommons
    {
        private const string BrandFilename = "branding.png";
        public int KeepLocalFilesForDays { get; set; } = 7;
        public int VideoTrailingTime { get; set; } = 10000;

        private readonly Guid ashtGuid = Guid.Parse("{1C67635A-4CF8-4277-AB43-3659E3F27C34}");
        private readonly Guid ascGuid = Guid.Parse("{4B459779-6AE5-4ECA-BF2D-B643BB208A12}");

        public AppCommons()
        {
            ExecutingFolder = GetAssemblyDirectory();
            Executable = Assembly.GetEntryAssembly().Location;
        }

        public AppType ApplicationType { get; set; }

        /// <summary>
        /// The default arm returns ashtGuid, so only Asc yields the other GUID.
        /// </summary>
        public Guid ApplicationGuid
        {
            get
            {
                return ApplicationType switch
                {
                    AppType.Asht => ashtGuid,
                    AppType.Asc => ascGuid,
                    _ => ashtGuid
                };
            }
        }

        public string ApplicationName
        {
            get
            {
                return ApplicationType switch
                {
                    AppType.Asht => "Tallavel ASHT 170",
                    AppType.Asc => "Tallavel ASC 170",
                    _ => "Tallavel ASHT 170"
                };
            }
        }

        public bool EnableFavorites { get; set; }
        public bool EnableExpertSettings { get; set; }
        public string ExecutingFolder { get; set; }
        public string MasterAccount { get; set; }
        public string Executable { get; }
        /// <summary>
        /// Computed on each read, so it follows later changes to ApplicationType.
        /// </summary>
        public string LocalDatabasePath => Path.Combine(Globals.GetLocalDataFolder(ApplicationType), "TallavelAccess.db");
        /// <summary>
        /// Yields the path to branding.png in the data folder only when that file exists, and an
        /// empty string otherwise, so callers test for empty rather than null.
        /// </summary>
        public string BrandingUri
        {
            get
            {
                string folder = Globals.GetLocalDataFolder(ApplicationType);

                if (string.IsNullOrEmpty(folder))
                {
                    return string.Empty;
                }

                string path = Path.Combine(folder, BrandFilename);
                if (!File.Exists(path))
                {
                    return string.Empty;
                }

                return path;
            }
        }
        public bool IsCtiViewer { get; set; }
        public string EntityId { get; set; }
        public bool AllowSnapshots { get; set; }

        private string GetAssemblyDirectory()
        {
            // CodeBase is a file URI whose Path part is escaped; unescaping turns sequences such
            // as %20 back into spaces before GetDirectoryName drops the file name.
            UriBuilder context = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(context.Path));
        }
    }
}
