namespace ObmeVia
{
    /// <summary>
    /// This interface provides the properties of validations present for settings.
    /// </summary>
    internal class Validations : IValidations
    {
        /// <summary>
        /// Minimum Length of for validations.
        /// </summary>
        public int MinLength { get; set; }
        /// <summary>
        /// Maximum Length of for validations.
        /// </summary>
        public int MaxLength { get; set; }
        /// <summary>
        /// Regular expression to create validations.
        /// </summary>
        public string RegexExp { get; set; }
        /// <summary>
        /// Error message if validation fails.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
