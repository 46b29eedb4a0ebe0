namespace ObmeVia
{
    /// <summary>
    /// This interface provides the dependency setting properties for settings.
    /// </summary>
    public interface IDependencySetting
    {
        /// <summary>
        /// GUID of the dependency setting.
        /// </summary>
        string Guid { get; }
        /// <summary>
        /// This flag will tell whether the flag is enabled or disabled.
        /// </summary>
        bool EnableFlag { get; }
    }
}
