namespace Tallavel.Access.WebSocketModule.Services.IoService
{
    using System;

    using Common;

    /// <summary>
    ///   A service which capsulates all required access to the IOs of an ASC (ClientServer),
    ///   with which the user agent is connected.
    /// </summary>
    public interface IIoService : IStatePointBaseService<IoStatePoint, bool>
    {
        /// <summary>
        /// This overload takes no desired value. The base interface also offers SetStatePoint(T,
        /// TU), with TU being bool here.
        /// </summary>
        Guid SetStatePoint(IoStatePoint statePoint);
    }
}
