/*
 * Argument checks in two forms: overloads that take an argument name throw ArgumentNullException
 * or ArgumentException naming it, while overloads without a name only return a bool for the caller
 * to act on. IsUrlValid combines a throwing null check with a scheme test.
 */
using System;

namespace Tallavel.Access.WebSocketModule
{
    internal static class GuardClauses
    {
        public static void IsNotNull(object argumentValue, String argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static bool IsNotNull(object argumentValue)
        {
            return argumentValue != null;
        }

        // ReSharper disable once UnusedMember.Global
        public static bool IsNull(object argumentValue)
        {
            return argumentValue == null;
        }

        // ReSharper disable once UnusedMember.Global
        public static void IsNotNullOrEmpty(String argumentValue, String argumentName)
        {
            // An empty string also throws ArgumentNullException, not ArgumentException.
            if (String.IsNullOrEmpty(argumentValue))
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static bool IsNotNullOrEmpty(string argumentValue)
        {
            return !String.IsNullOrEmpty(argumentValue);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool IsNotEqual<T>(T one, T two)
        {
            // one must be non-null, since Equals is called on it.
            return !one.Equals(two);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool IsNot<T>(T one, T two)
        {
            return one.Equals(two);
        }

        // ReSharper disable once UnusedMember.Global
        public static void IsNotZero(int argumentValue, String argumentName)
        {
            if (argumentValue == 0)
            {
                throw new ArgumentException(String.Format("Argument '{0}' cannot be zero", argumentName), argumentName);
            }
        }

        public static bool IsNotZero(int argumentValue)
        {
            return argumentValue != 0;
        }

        // ReSharper disable once UnusedMember.Global
        public static void IsLessThan(int maxValue, int argumentValue, String argumentName)
        {
            // Strict bound: with maxValue 10, an argument of 10 already throws.
            if (argumentValue >= maxValue)
            {
                throw new ArgumentException(String.Format("Argument '{0}' cannot exceed {1}", argumentName, maxValue), argumentName);
            }
        }

        // ReSharper disable once UnusedMember.Global
        public static bool IsLessThan(int maxValue, int argumentValue)
        {
            // Same strict comparison as the throwing overload, returned as a bool.
            return (argumentValue < maxValue);
        }

        // ReSharper disable once UnusedMember.Global
        public static void IsMoreThan(int minValue, int argumentValue, String argumentName)
        {
            // Strict bound: with minValue 0, an argument of 0 throws and 1 passes.
            if (argumentValue <= minValue)
            {
                throw new ArgumentException(String.Format("Argument '{0}'  cannot be lower than {1}", argumentName, minValue), argumentName);
            }
        }

        // ReSharper disable once UnusedMember.Global
        public static bool IsMoreThan(int minValue, int argumentValue)
        {
            return (argumentValue > minValue);
        }

        public static bool IsUrlValid(String url)
        {
            // A null url throws here instead of returning false.
            IsNotNull(url, "url");

            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   && (uri.Scheme == "http" || uri.Scheme == "https");
        }
    }
}
