namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// Life cycle every handler shares: Initialize when a session starts, CleanUp when it ends.
/// </summary>
public interface IBaseHandler
{
    /// <summary>
    /// Name of the handler in log lines.
    /// </summary>
    string DisplayName { get; }

    void Initialize();

    void CleanUp();
}
