// Stand-in for the Gu.Localization library (not served by NuGet), written for this project from its callers:
// translation through a resource type's ResourceManager, the current culture and its change event.
namespace Gu.Localization
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    /// <summary>What a translation returns when the key has no value.</summary>
    public enum ErrorHandling
    {
        Inherit,
        Throw,
        ReturnErrorInfo,
        ReturnErrorInfoPreserveNeutral,
    }

    public class CultureChangedEventArgs : EventArgs
    {
        public CultureChangedEventArgs(CultureInfo culture) => Culture = culture;

        public CultureInfo Culture { get; }
    }

    public static class Translator
    {
        private static CultureInfo culture;

        public static event EventHandler<CultureChangedEventArgs> CurrentCultureChanged;

        /// <summary>The culture set by the program; null while none is set.</summary>
        public static CultureInfo Culture
        {
            get => culture;
            set
            {
                if (Equals(culture, value))
                {
                    return;
                }

                culture = value;
                CurrentCultureChanged?.Invoke(null, new CultureChangedEventArgs(CurrentCulture));
            }
        }

        /// <summary>The culture translations use: the one set, else the thread's UI culture.</summary>
        public static CultureInfo CurrentCulture => culture ?? CultureInfo.CurrentUICulture;

        public static string Translate(ResourceManager resourceManager, string key, ErrorHandling errorHandling = ErrorHandling.Inherit)
            => Translate(resourceManager, key, CurrentCulture, errorHandling);

        public static string Translate(ResourceManager resourceManager, string key, CultureInfo language, ErrorHandling errorHandling = ErrorHandling.Inherit)
        {
            var value = resourceManager.GetString(key, language ?? CurrentCulture);
            if (value != null)
            {
                return value;
            }

            if (errorHandling == ErrorHandling.Throw)
            {
                throw new ArgumentOutOfRangeException(nameof(key), key, $"The resources {resourceManager.BaseName} have no key {key}.");
            }

            return $"!{key}!";
        }
    }

    /// <summary>Translates keys of the resource type <typeparamref name="TResource"/>.</summary>
    public static class Translator<TResource>
    {
        private static readonly ResourceManager ResourceManager =
            (ResourceManager)typeof(TResource).GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null);

        public static string Translate(string key, ErrorHandling errorHandling = ErrorHandling.Inherit)
            => Translator.Translate(ResourceManager, key, errorHandling);

        public static string Translate(string key, CultureInfo language, ErrorHandling errorHandling = ErrorHandling.Inherit)
            => Translator.Translate(ResourceManager, key, language, errorHandling);
    }
}
