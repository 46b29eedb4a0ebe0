namespace Tallavel.Access.WebSocketModule.Services.DoNotDisturbService
{
    /// <summary>
    /// Service for the do-not-disturb (away) state points: yes/no points named "dnd".
    /// </summary>
    public interface IDoNotDisturbService : IStatePointBaseService<DoNotDisturbStatePoint, bool>
    {
    }
}
