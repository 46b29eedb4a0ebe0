namespace Tallavel.Access.WebSocketModule.Services.RedirectionService
{
    /// <summary>
    /// Service for the call rerouting state points: text points named "redir" whose value is "target,seconds,flag".
    /// </summary>
    public interface IRedirectionService : IStatePointBaseService<RedirectionStatePoint, string>
    {
    }
}
