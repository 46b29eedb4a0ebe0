/*
 * Do-not-disturb point with a Boolean value, adding nothing to StatePointBase.
 */
using System;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.DoNotDisturbService
{
    public class DoNotDisturbStatePoint : StatePointBase<Boolean>
    {
    }
}
