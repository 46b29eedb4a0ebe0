/*
 * Extension helpers shared across the module: string tests that recognise state point addresses by
 * their last path segment, enum parsing and description lookup, draining a blocking collection,
 * and a type check that turns a base Envelope into a typed one. The methods keep no state between
 * calls.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Tallavel.Access.WebSocketModule.Protocol;


namespace Tallavel.Access.WebSocketModule
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// True only when the trimmed value ends with "/dnd", compared case-sensitively; null or
        /// empty gives false.
        /// </summary>
        public static bool IsDoNotDisturbStatePoint(this string value)
        {

            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.Trim().EndsWith("/dnd");
        }

        /// <summary>
        /// Same test as above, for the "/doormatic" suffix.
        /// </summary>
        public static bool IsDoormaticStatePoint(this string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.Trim().EndsWith("/doormatic");
        }

        // ReSharper disable once UnusedMember.Local
        private static readonly Regex doorMatcher = new Regex("/door[\\d]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        // ReSharper disable once UnusedMember.Local
        private static readonly Regex lightMatcher = new Regex("/light[\\d]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Empties the collection by taking and discarding items until Count reports zero; a null
        /// collection throws ArgumentNullException.
        /// </summary>
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
            {
                throw new ArgumentNullException("blockingCollection");
            }

            while (blockingCollection.Count > 0)
            {
                T item;
                blockingCollection.TryTake(out item);
            }
        }

        /// <summary>
        /// Parses case-insensitively, so "open" maps to a member named Open; an unknown name makes
        /// Enum.Parse throw.
        /// </summary>
        public static T ToEnum<T>(this String value)where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Unlike ToEnum, this name check is case-sensitive.
        /// </summary>
        public static bool IsDefinedEnum<T>(this String value) where T : struct
        {
            return Enum.IsDefined(typeof (T), value);
        }

        /// <summary>
        /// Parses without throwing: a null, empty or unknown string yields defaultValue, which is
        /// default(T) when omitted.
        /// </summary>
        public static T ToEnumWithDefault<T>(this String self, T defaultValue = default(T)) where T : struct => 
            Enum.TryParse(self, true, out T result)
            ? result
            : defaultValue;

        /// <summary>
        /// Returns the description attribute of an enum, if present
        /// </summary>
        public static string GetDescription<T>(this T enumValue) where T : Enum
        {
            // True only when T is System.Enum itself rather than a concrete enum type, and then
            // null is returned.
            if (!typeof(T).IsEnum)
            {
                return null;
            }
            var description = enumValue.ToString();
            // With no matching field, as for a flags combination, or with no DescriptionAttribute,
            // the member name from ToString is returned.
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (fieldInfo != null)
            {
                var attrs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                    description = ((DescriptionAttribute)attrs[0]).Description;
            }
            return description;
        }
      
        public  static bool CastToEnvelope<T>(this Envelope envelope, out Envelope<T> castedEnvelope) where T : new()
        {
            castedEnvelope = null;
        
            // A null envelope, or one of another payload type, leaves the out value null and
            // returns false.
            if (!(envelope is Envelope<T>  typedEnvelope))
            {
                return false; 
            }

            castedEnvelope = typedEnvelope;
            return true;
        }
    }
}
