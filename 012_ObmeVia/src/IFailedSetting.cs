namespace ObmeVia
{
    /// <summary>
    /// This interface provides the name and id of a setting that failed to update.
    /// </summary>
    internal interface IFailedSetting
    {
        /// <summary>
        /// Read-only view. The implementing FailedSetting class adds public setters.
        /// </summary>
        string Name { get; }
        string Id { get; }
    }
}
