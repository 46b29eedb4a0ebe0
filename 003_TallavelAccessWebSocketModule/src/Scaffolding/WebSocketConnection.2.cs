/*
 * Groups one user agent's WebSocket access: a single IWebSocketService shared by a notify service
 * and twelve feature services, from subscriptions and state points through video, tables and
 * picture grabs. Create resolves the socket, envelope, serialization and message services from a
 * Ninject kernel, builds the group, and only then attaches the user agent id to the notify
 * service, so the id is in place before the instance is handed out. Dispose releases the three
 * feature services it checks for IDisposable.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    using System;
    using System.Diagnostics;

    using Ninject;

    using Protocol;
    using Protocol.Payload;

    using Services;
    using Services.EnvelopeService;
    using Services.SerializationService;
    using Services.WebSocketMessageService;
    using Services.WebSocketService;

    internal class WebSocketConnection : IDisposable
    {
        public static WebSocketConnection Create(IKernel kernel, WebSocketUserAgentId webSocketAgentId)
        {
            // Each kernel.Get call asks Ninject for the service bound to that interface; Ninject
            // throws if no binding can be resolved.
            WebSocketConnection tmp = new WebSocketConnection(
                kernel.Get<IWebSocketService>(),
                kernel.Get<IEnvelopeService>(),
                kernel.Get<ISerializationService>(),
                kernel.Get<IWebSocketMessageService>());

            // The constructor takes no agent id, so this call is what ties the notify service to
            // the given agent.
            tmp.NotifyService.AttachWebSocketUserAgentId(webSocketAgentId);

            return tmp;
        }

        /// <summary>
        /// The instance passed in is handed to every service built in the constructor.
        /// </summary>
        public IWebSocketService WebSocketService {
            get;
        }

        public IWebSocketNotifyService NotifyService {
            get;
        }

        public IWebSocketSubscriptionService WebSocketSubscriptionService {
            get;
        }

        public IWebSocketStatePointService WebSocketStatePointService {
            get;
        }

        public IWebSocketContactService WebSocketContactsService {
            get;
        }

        public IWebSocketCamListService WebSocketCamListService {
            get;
        }

        public IWebSocketCallFieldService WebSocketCallFieldService {
            get;
        }

        public IWebSocketStartVideoService WebSocketStartVideoService {
            get;
        }

        public IWebSocketStopVideoService WebSocketStopVideoService {
            get;
        }

        public IWebSocketAssistantCallService WebSocketAssistantCallService {
            get;
        }

        public IWebSocketTableService WebSocketTableService {
            get;
        }

        public IWebSocketTableRecordDeleteService WebSocketTableRecordDeleteService {
            get;
        }

        public IWebSocketTableAttachmentService WebSocketTableAttachmentService {
            get;
        }

        public IWebSocketGrabPicService WebSocketGrabPicService {
            get;
        }

        /// <summary>
        /// Protected, so outside code gets instances through Create or a subclass.
        /// </summary>
        protected WebSocketConnection(
            IWebSocketService webSocketService,
            IEnvelopeService envelopeService,
            ISerializationService serializationService,
            IWebSocketMessageService webSocketMessageService)
        {
            // Assigned first because the next two lines read the WebSocketService property; moving
            // it later would hand them null.
            WebSocketService = webSocketService;
            NotifyService = new WebSocketNotifyService(WebSocketService);
            // Subscription handling is built from the envelope and socket services only, without
            // the serializer.
            WebSocketSubscriptionService = new WebSocketSubscriptionService(envelopeService, WebSocketService);
            WebSocketStatePointService = new WebSocketStatePointService(
                envelopeService,
                serializationService,
                webSocketService);
            WebSocketContactsService = new WebSocketContactService(
                envelopeService,
                serializationService,
                webSocketService);
            WebSocketCamListService = new WebSocketCamListService(
                envelopeService,
                serializationService,
                webSocketService);

            WebSocketCallFieldService = new WebSocketCallFieldService(
                envelopeService,
                serializationService,
                webSocketService);
            // From here on, the constructors take the socket service first and the envelope
            // service second, the reverse of the calls above; keep each order when editing.
            WebSocketStartVideoService = new WebSocketStartVideoService(
                webSocketService,
                envelopeService,
                serializationService);
            // Stopping video is built without the serializer.
            WebSocketStopVideoService = new WebSocketStopVideoService(webSocketService, envelopeService);
            WebSocketAssistantCallService = new WebSocketAssistantCallService(
                webSocketService,
                envelopeService,
                serializationService);
            WebSocketTableService = new WebSocketTableService(webSocketService, envelopeService, serializationService);

            WebSocketTableRecordDeleteService = new WebSocketTableRecordDeleteService(webSocketService,
                envelopeService,
                serializationService);

            WebSocketTableAttachmentService = new WebSocketTableAttachmentService(webSocketService,
                envelopeService,
                serializationService);

            WebSocketGrabPicService = new WebSocketGrabPicService(webSocketService,
                envelopeService,
                serializationService);
        }

        #region IDisposable Support
        /// <summary>
        /// Set only after the whole body succeeds, so after an exception a later Dispose runs the
        /// teardown again.
        /// </summary>
        private bool _disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue) {
                using (new Logger.MethodLogWrapper($"Type:{GetType().Name}; Dispose(disposing: {disposing})", null))
                    try {
                        Debug.WriteLine($"---> Disposing type: {GetType().Name}");

                        // With disposing false nothing is released and only the flag is set.
                        if (disposing) {
                            Debug.WriteLine("Disposing...");

                            // Only the state point, contacts and camera-list services are checked
                            // for IDisposable here; the other services and WebSocketService are
                            // not disposed by this class.
                            if (WebSocketStatePointService != null && WebSocketStatePointService is IDisposable) {
                                ((IDisposable)WebSocketStatePointService).Dispose();
                            }
                            if (WebSocketContactsService != null && WebSocketContactsService is IDisposable) {
                                ((IDisposable)WebSocketContactsService).Dispose();
                            }
                            if (WebSocketCamListService != null && WebSocketCamListService is IDisposable) {
                                ((IDisposable)WebSocketCamListService).Dispose();
                            }
                        }

                        Debug.WriteLine("---> Disposing done");

                        _disposedValue = true;
                    } catch (Exception ex) {
                        // The failure is logged and rethrown, so the caller still sees it and the
                        // flag stays false.
                        Logger.Instance.Exception(ex);
                        throw;
                    }
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            using (new Logger.MethodLogWrapper(this.GetType().Name, true)) {
                // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
                Dispose(true);
                // After explicit disposal, tells the runtime no finalizer call is needed for this
                // object.
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
