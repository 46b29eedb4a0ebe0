/*
 * Generic subscribe payload whose Address and Data share the type parameter T. When a stored
 * subscribe request has this shape with T as string, its Target picks the list reply type. With T
 * as RecordTableType, the reply is parsed as a table response.
 */
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;
using Tallavel.Access.WebSocketModule.Services.VideoService;
using Tallavel.Access.WebSocketModule.Services.VCardService;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.IoService;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class ClientSubscribePayload<T>
    {
        public SubscriptionTargets Target { get; set; }

        public T Address { get; set; }

        public string EntityId { get; set; }

        public T Data { get; set; }
    }
}
