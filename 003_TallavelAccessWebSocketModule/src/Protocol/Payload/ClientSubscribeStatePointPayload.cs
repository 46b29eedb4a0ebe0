/*
 * Subscribe payloads for state points. The non-generic request names a Target, a StatePointType
 * and an address array, and the reply handler uses that StatePointType to choose T. The generic
 * reply adds an Addresses list and hides the array Address with a dictionary from address to T.
 */
using System.Collections.Generic;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.VCardService;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Access.WebSocketModule.Services.IoService;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class ClientSubscribeStatePointPayload
    {
        public SubscriptionTargets Target { get; set; }

        public StatePointType StatePointType { get; set; }

        public string[] Address { get; set; }
    }

    internal class ClientSubscribeStatePointPayload<T>
        : ClientSubscribeStatePointPayload
        where T : class
    {
        public List<string> Addresses { get; set; }

        /// <summary>
        /// The reply maps each subscribed address to its state point.
        /// </summary>
        public new Dictionary<string, T> Address { get; set; }
    }
}
