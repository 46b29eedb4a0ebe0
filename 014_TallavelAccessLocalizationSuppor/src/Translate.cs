namespace Tallavel.Access.Localization
{
    using Gu.Localization;
    using Tallavel.Access.Localization.SupportedLanguages;

    /// <summary>
    /// Translates keys of the program's <see cref="UIStrings"/> into the current culture.
    /// </summary>
    public static class Translate
    {
        public static string Key(string key, ErrorHandling errorHandling = ErrorHandling.ReturnErrorInfoPreserveNeutral)
        {
            return Translator.Translate(UIStrings.ResourceManager, key, errorHandling);
        }
    }
}
