/*
 * Gives the whole process one parse of its own command line, created lazily and skipping the first
 * element, which is the program path. The properties pass through to the parsed
 * CommandLineArguments.
 */
namespace Tallavel.Access.Utilities
{
    using System;
    using System.Linq;

    /// <summary>
    /// The command line this process was started with.
    /// </summary>
    public sealed class CommandLineOptions
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the value in a thread-safe way by default, so the command line is
        /// read and parsed once, on the first access to Instance.
        /// </summary>
        private static readonly Lazy<CommandLineOptions> instance_ =
            new Lazy<CommandLineOptions>(() => new CommandLineOptions(Environment.GetCommandLineArgs().Skip(1).ToArray()));

        private CommandLineOptions(string[] args)
        {
            Options = new CommandLineArguments(args);
        }

        public static CommandLineOptions Instance => instance_.Value;

        public CommandLineArguments Options { get; }

        public bool EnableSoftwareRendering => Options.EnableSoftwareRendering;
        public bool SkipUpdateCheck => Options.SkipUpdateCheck;
        public bool IgnoreAppLock => Options.IgnoreAppLock;
        public bool EnableExpertMode => Options.EnableExpertMode;
        public bool EnableCzechLanguage => Options.EnableCzechLanguage;
        public bool UseEmptyCredentials => Options.UseEmptyCredentials;
    }
}
