/*
 * Keeps this client's camera list current and sends video requests over the WebSocket connection.
 * SubscribeCameraList asks for the list; its reply raises SubscribeRequestResponseReceived and
 * CameraListRetrieved. After that, the server's ClientUpdated and ClientDeleted pushes are turned
 * into CameraListUpdateReceived. Every request builds an envelope with the session id and
 * language, sends it with a reply handler, and returns the envelope's message Guid. The reply
 * handler later raises the matching event with that Guid and a failed flag, so callers can pair
 * replies with requests. Guid.Empty means the input was rejected and nothing was sent.
 */
using System;
using System.Net;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
    /// <summary>
    /// The camera list of this client and the video requests. The list arrives with the reply to
    /// the subscription; afterwards the server pushes single cameras as ClientUpdated and removed
    /// cameras as ClientDeleted. Video start and stop requests (H.264 to this client, or porter's
    /// desk video to another entity) are answered with a bool, reported with the request Guid.
    /// </summary>
    internal sealed class VideoServiceImplementation : BaseServiceImplementation, IVideoService
    {
        public VideoServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, WebSocketConnection webSocketConnection,
                                          IEnvelopeService envelopeServiceParam)
            : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
        {
            // The push handlers are registered in the constructor, before any subscribe call.
            // Their callback details name the camera list target, which ties them to that
            // subscription rather than to other ClientUpdated or ClientDeleted traffic.
            var updatedCamera = new PermanentCallback(WebSocketClientCommand.ClientUpdated, HandleReceivedClientUpdatedCommand)
            {
                CallbackDetails = { Target = SubscriptionTargets.CameraList }
            };
            var deletedCamera = new PermanentCallback(WebSocketClientCommand.ClientDeleted, HandleReceivedClientDeletedCommand)
            {
                CallbackDetails = { Target = SubscriptionTargets.CameraList }
            };
            // Both callbacks are registered in one call. Each is a PermanentCallback, unlike the
            // per-request reply handlers that SendEnvelope takes.
            WebSocketConnection.RegisterCallback(updatedCamera, deletedCamera);
        }

        public event EventHandler<ItemListRetrievedEventArgs<VideoCamera>> CameraListRetrieved;

        public event EventHandler<RequestResponseEventArgs> PortersDeskRequestResponseReceived;

        public event EventHandler<RequestResponseEventArgs> VideoRequestResponseReceived;

        public event EventHandler<CameraListUpdateReceivedEventArgs> CameraListUpdateReceived;

        public event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;

        public Guid SubscribeCameraList()
        {
            return CameraListSubscriptionOperation(WebSocketClientCommand.ClientSubscribe);
        }

        public Guid UnsubscribeCameraList()
        {
            return CameraListSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe);
        }

        /// <summary>
        /// Asks the server to stream the camera as H.264 to targetAddress:targetPort.
        /// </summary>
        public Guid RequestVideoStart(in string camera, in IPAddress targetAddress, in int targetPort, in StreamResolution requestedResolution)
        {
            // Both a camera and a target address are needed to build the stream destination.
            // Without them nothing is sent and Guid.Empty is returned, so no reply event will
            // follow.
            if (string.IsNullOrEmpty(camera) || targetAddress == null)
            {
                Logger.Warn("Video start needs a camera and a target address.");
                return Guid.Empty;
            }

            var envelope = EnvelopeService.CreateEnvelope<VideoStreamPayload>(WebSocketClientCommand.ClientVideoStartH264, ClientInfo.SessionId, out Guid messageId);
            envelope.Meta.Language = ClientInfo.Language;
            envelope.Data.Camera = camera;
            envelope.Data.RecipientIpAddress = targetAddress.ToString();
            envelope.Data.RecipientPort = targetPort;
            envelope.Data.Resolution = requestedResolution;

            Logger.Debug("Requesting video of camera [{0}] to [{1}:{2}], {3}.", camera, targetAddress, targetPort, requestedResolution);
            SendEnvelope(envelope, HandleReceivedVideoCommand);
            return messageId;
        }

        public Guid RequestVideoStop(in string camera)
        {
            // Unlike the start request, an empty camera is rejected here without a log entry. The
            // result is still Guid.Empty and nothing is sent.
            if (string.IsNullOrEmpty(camera))
            {
                return Guid.Empty;
            }

            var envelope = EnvelopeService.CreateEnvelope<VideoStreamPayload>(WebSocketClientCommand.ClientVideoStopH264, ClientInfo.SessionId, out Guid messageId);
            envelope.Meta.Language = ClientInfo.Language;
            envelope.Data.Camera = camera;

            Logger.Debug("Requesting video stop of camera [{0}].", camera);
            // Stop shares the start reply handler, so both answers arrive through
            // VideoRequestResponseReceived. The command logged there tells them apart.
            SendEnvelope(envelope, HandleReceivedVideoCommand);
            return messageId;
        }

        public Guid RequestStartPortersDesk(in string camera, in string target)
        {
            return PortersDeskOperation(WebSocketClientCommand.ClientVideoStartPorter, camera, target);
        }

        public Guid RequestStopPortersDesk(in string camera, in string target)
        {
            return PortersDeskOperation(WebSocketClientCommand.ClientVideoStopPorter, camera, target);
        }

        /// <summary>
        /// Subscribe and unsubscribe send the same payload: the camera list target and this
        /// client's own entity id. They differ only in the command and the reply handler, because
        /// the subscribe reply carries the camera table while the unsubscribe reply is a plain
        /// bool.
        /// </summary>
        private Guid CameraListSubscriptionOperation(WebSocketClientCommand command)
        {
            var envelope = EnvelopeService.CreateEnvelope<ClientSubscribePayload<string>>(command, ClientInfo.SessionId, out Guid messageId);
            envelope.Meta.Language = ClientInfo.Language;
            envelope.Data.Target = SubscriptionTargets.CameraList;
            envelope.Data.Address = ClientInfo.EntityId;

            if (command == WebSocketClientCommand.ClientSubscribe)
            {
                SendEnvelope(envelope, HandleReceivedClientSubscribeCommand);
            }
            else
            {
                SendEnvelope(envelope, HandleReceivedClientUnsubscribeCommand);
            }

            return messageId;
        }

        /// <summary>
        /// Sends the video of camera to the entity target (the video sink of a call).
        /// </summary>
        private Guid PortersDeskOperation(WebSocketClientCommand command, string camera, string target)
        {
            // The camera and the target entity are both required. Either one empty returns
            // Guid.Empty with a warning and sends nothing.
            if (string.IsNullOrEmpty(camera) || string.IsNullOrEmpty(target))
            {
                Logger.Warn("Porter's desk video needs a camera and a target.");
                return Guid.Empty;
            }

            var envelope = EnvelopeService.CreateEnvelope<PortersDeskVideoPayload>(command, ClientInfo.SessionId, out Guid messageId);
            envelope.Meta.Language = ClientInfo.Language;
            envelope.Data.Source = camera;
            envelope.Data.Target = target;

            Logger.Debug("Sending [{0}] for camera [{1}] and target [{2}].", command, camera, target);
            SendEnvelope(envelope, HandleReceivedPortersDeskCommand);
            return messageId;
        }

        private void HandleReceivedClientSubscribeCommand(Envelope envelope, bool hasFailed)
        {
            // A transport failure, or a reply that is not a camera table, still raises both
            // events. Subscribers therefore always hear about their request: first failed=true,
            // then a list result created without cameras.
            if (hasFailed || !envelope.CastToEnvelope(out Envelope<ClientSubscribeTablePayload<VideoCamera>> receivedData))
            {
                SubscribeRequestResponseReceived?.Invoke(this, RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
                CameraListRetrieved?.Invoke(this, ItemListRetrievedEventArgs<VideoCamera>.Create(envelope.Meta.Guid));
                return;
            }

            SubscribeRequestResponseReceived?.Invoke(this, RequestResponseEventArgs.Create(envelope.Meta.Guid, false));
            // A successful reply whose table value is null is reported as an empty array, so
            // CameraListRetrieved handlers never receive a null list.
            CameraListRetrieved?.Invoke(this, ItemListRetrievedEventArgs<VideoCamera>.Create(envelope.Meta.Guid, receivedData.Data.Value ?? Array.Empty<VideoCamera>()));
        }

        private void HandleReceivedClientUnsubscribeCommand(Envelope envelope, bool hasFailed)
        {
            // The cast is attempted only when the transport succeeded, and receivedData is read
            // only when the cast succeeded. A reply of false counts as a failure just like a
            // broken one.
            var failed = hasFailed || !envelope.CastToEnvelope(out Envelope<bool> receivedData) || !receivedData.Data;
            SubscribeRequestResponseReceived?.Invoke(this, RequestResponseEventArgs.Create(envelope.Meta.Guid, failed));
        }

        private void HandleReceivedVideoCommand(Envelope envelope, bool hasFailed)
        {
            // Failure has three sources: the transport, a payload that is not a bool, or a server
            // answer of false. For example, a well-formed reply of false gives failed=true.
            var failed = hasFailed || !envelope.CastToEnvelope(out Envelope<bool> receivedData) || !receivedData.Data;
            Logger.Debug("[{0}] request [{1}] has {2}.", envelope.Meta.Command, envelope.Meta.Guid, failed ? "failed" : "succeeded");
            VideoRequestResponseReceived?.Invoke(this, RequestResponseEventArgs.Create(envelope.Meta.Guid, failed));
        }

        private void HandleReceivedPortersDeskCommand(Envelope envelope, bool hasFailed)
        {
            // This uses the same rule as the video replies, but reports through its own event so
            // porter's desk results stay apart from H.264 stream results.
            var failed = hasFailed || !envelope.CastToEnvelope(out Envelope<bool> receivedData) || !receivedData.Data;
            Logger.Debug("[{0}] request [{1}] has {2}.", envelope.Meta.Command, envelope.Meta.Guid, failed ? "failed" : "succeeded");
            PortersDeskRequestResponseReceived?.Invoke(this, RequestResponseEventArgs.Create(envelope.Meta.Guid, failed));
        }

        private void HandleReceivedClientUpdatedCommand(Envelope envelope, bool hasFailed)
        {
            // Broken or empty pushes are dropped silently. No event is raised, because no request
            // Guid is waiting for them.
            if (hasFailed || !envelope.CastToEnvelope(out Envelope<ClientUpdatePayload<VideoCamera>> receivedData) || receivedData.Data.Value == null)
            {
                return;
            }

            var camera = receivedData.Data.Value;
            // A pushed camera may come without its own entity id. In that case the envelope's
            // address is used, for example EntityId "" with Address "cam-7" becomes "cam-7".
            // Cameras compare by entity id, so this lets subscribers match the update to a listed
            // camera.
            if (string.IsNullOrEmpty(camera.EntityId))
            {
                camera.EntityId = receivedData.Data.Address;
            }

            CameraListUpdateReceived?.Invoke(this, CameraListUpdateReceivedEventArgs.Create(CameraListUpdateType.Update, camera));
        }

        private void HandleReceivedClientDeletedCommand(Envelope envelope, bool hasFailed)
        {
            if (hasFailed || !envelope.CastToEnvelope(out Envelope<ClientDeletedPayload> receivedData) || string.IsNullOrEmpty(receivedData.Data.Address))
            {
                return;
            }

            // A deletion carries only the address, so the update event gets the id rather than a
            // camera object. Pushes with an empty address are skipped above.
            CameraListUpdateReceived?.Invoke(this, CameraListUpdateReceivedEventArgs.Create(CameraListUpdateType.Deleted, receivedData.Data.Address));
        }
    }
}
