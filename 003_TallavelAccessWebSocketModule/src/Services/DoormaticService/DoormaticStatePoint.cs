/*
 * Doormatic point with a Boolean value, adding nothing to StatePointBase.
 */
using System;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.DoormaticService
{
    public class DoormaticStatePoint : StatePointBase<Boolean>
    {
    }
}
