/*
 * Turns command-line arguments into a fixed set of boolean switches. An argument counts when it
 * has at least two characters and starts with '-' or '/'. The rest of the argument is matched
 * against known names, ignoring case. Unknown switches and other arguments are ignored.
 */
namespace Tallavel.Access.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The switches the programs take on their command line, e.g. <c>-soft</c>; '-' or '/' lead, case does not count.
    /// </summary>
    public class CommandLineArguments
    {
        /// <summary>
        /// Leaves every switch false.
        /// </summary>
        public CommandLineArguments()
        {
        }

        public CommandLineArguments(IEnumerable<string> args)
        {
            // Because a set is used, repeated switches do no harm: "-SOFT" and "/soft" both set
            // EnableSoftwareRendering, and a bare "-" fails the length check.
            var switches = new HashSet<string>(args.Where(x => x.Length > 1 && (x[0] == '-' || x[0] == '/'))
                                                   .Select(x => x.Substring(1)),
                                               StringComparer.OrdinalIgnoreCase);
            EnableSoftwareRendering = switches.Contains("soft");
            SkipUpdateCheck = switches.Contains("skipupdate");
            IgnoreAppLock = switches.Contains("ignoreapplock");
            EnableExpertMode = switches.Contains("expert");
            EnableCzechLanguage = switches.Contains("czech");
            UseEmptyCredentials = switches.Contains("emptycredentials");
            DisableSecureCommunication = switches.Contains("insecure");
        }

        public bool EnableSoftwareRendering { get; }
        public bool SkipUpdateCheck { get; }
        public bool IgnoreAppLock { get; }
        public bool EnableExpertMode { get; }
        public bool EnableCzechLanguage { get; }
        public bool UseEmptyCredentials { get; }
        public bool DisableSecureCommunication { get; }
    }
}
