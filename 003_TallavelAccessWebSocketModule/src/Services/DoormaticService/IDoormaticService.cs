namespace Tallavel.Access.WebSocketModule.Services.DoormaticService
{
    /// <summary>
    /// Service for the door function (doormatic) state points: yes/no points named "doormatic".
    /// </summary>
    public interface IDoormaticService : IStatePointBaseService<DoormaticStatePoint, bool>
    {
    }
}
