namespace Tallavel.Basics.Miscellaneous
{
    using System;

    public static class MiscellaneousHelper
    {
        /// <summary>
        /// A short id for log lines: eight hex digits of a new GUID.
        /// </summary>
        public static string GenerateShortId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
