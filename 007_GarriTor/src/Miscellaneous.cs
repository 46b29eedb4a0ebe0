using System;

namespace GarriTor
{
    /// <summary>
    /// Small helpers shared by the media classes.
    /// </summary>
    public static class Miscellaneous
    {
        /// <summary>
        /// An eight character hex id, short enough for log lines, for example "3f9a0c1e".
        /// </summary>
        public static string GenerateShortId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
