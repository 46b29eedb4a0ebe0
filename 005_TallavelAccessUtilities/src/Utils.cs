namespace Tallavel.Access.Utilities
{
    using System.Reflection;

    public static class Utils
    {
        /// <summary>
        /// The version of the running program: "major.minor.build.revision", or without the revision when not full.
        /// </summary>
        public static string GetApplicationVersion(bool full = true)
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            return version.ToString(full ? 4 : 3);
        }
    }
}
