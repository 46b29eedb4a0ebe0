using System.Collections.Generic;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.VCardService;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Access.WebSocketModule.Services.IoService;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// Bool and Automation share IoStatePoint data. A Bool update is narrowed by its address to
    /// DoNotDisturb, Doormatic or Automation.
    /// </summary>
    internal enum StatePointType
    {
        None, Redirection, Camera, Presence, Doormatic, DoNotDisturb, Bool, Automation
    }

    internal class ClientSubscribeStatePointPayload
    {
        public StatePointType StatePointType { get; set; }
    }

    /// <summary>
    /// No member uses T. It only gives a distinct closed type to deserialize replies into.
    /// Addresses lists the state points the reply covers.
    /// </summary>
    internal class ClientSubscribeStatePointPayload<T>
        : ClientSubscribeStatePointPayload
        where T : class
    {
        public List<string> Addresses { get; set; }
    }
}
