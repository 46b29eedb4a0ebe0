using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Tallavel.Access.DataPlugin.Entities.StatePoint;

namespace Tallavel.Access.DataPlugin
{
    /// <summary>
    /// Enum parsing for the JSON converters, the state point type read off an address, and
    /// emptying of the blocking queues.
    /// </summary>
    internal static class ExtensionMethods
    {
        private static readonly Regex doorMatcher = new Regex("/door[\\d]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex lightMatcher = new Regex("/light[\\d]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Case-insensitive, so the upper-case wire names ("CLIENT__HELLO", "BOOL") match the
        /// members. Throws on null or an unknown name.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Case-insensitive; unknown or null text yields defaultValue instead of throwing. Numeric
        /// text such as "404" parses to that value.
        /// </summary>
        public static T ToEnumWithDefault<T>(this string value, T defaultValue = default(T)) where T : struct =>
            Enum.TryParse(value, true, out T result)
                ? result
                : defaultValue;

        /// <summary>
        /// Reads the type from the last segment of an address such as "S1/1001/dnd"
        /// (case-insensitive). "door", "door1", "light" and "light1" are openers and lights; any
        /// other point is a plain switch (Bool). Null or empty gives Default.
        /// </summary>
        public static StatePointType ToStatePointType(this string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return StatePointType.Default;
            }

            address = address.Trim();
            if (address.EndsWith("/presence", StringComparison.InvariantCultureIgnoreCase))
                return StatePointType.Presence;
            if (address.EndsWith("/dnd", StringComparison.InvariantCultureIgnoreCase))
                return StatePointType.Dnd;
            if (address.EndsWith("/doormatic", StringComparison.InvariantCultureIgnoreCase))
                return StatePointType.Doormatic;
            if (address.EndsWith("/redir", StringComparison.InvariantCultureIgnoreCase))
                return StatePointType.Redir;
            if (address.EndsWith("/camera", StringComparison.InvariantCultureIgnoreCase))
                return StatePointType.Camera;
            if (doorMatcher.IsMatch(address))
                return StatePointType.Door;
            if (lightMatcher.IsMatch(address))
                return StatePointType.Light;
            return StatePointType.Bool;
        }

        /// <summary>
        /// Takes items until the collection reads empty; items added meanwhile are taken too.
        /// </summary>
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
            {
                throw new ArgumentNullException(nameof(blockingCollection));
            }

            while (blockingCollection.Count > 0)
            {
                blockingCollection.TryTake(out _);
            }
        }
    }
}
