/*
 * Validation limits: minimum and maximum length, a regular expression and an error message.
 */
namespace ObmeVia
{
    public interface IValidations
    {
        int MinLength { get; }
        int MaxLength { get; }
        string RegexExp { get; }
        string ErrorMessage { get; }
    }
}
