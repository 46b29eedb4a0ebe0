/*
 * Common base for the WebSocket services. It stores the client identity, the shared connection and
 * the envelope factory that the constructor receives, and it routes outgoing envelopes to the
 * connection together with a handler for the reply.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services
{
    internal abstract class BaseServiceImplementation : LoggerBase
    {
        protected BaseServiceImplementation(ILogger loggerParam,
            ClientInfo clientInfo,
            WebSocketConnection webSocketConnection,
            IEnvelopeService envelopeServiceParam
            ) : base(loggerParam)
        {
            EnvelopeService = envelopeServiceParam;
            WebSocketConnection = webSocketConnection;
            ClientInfo = clientInfo;
        }

        public ClientInfo ClientInfo { get; }

        protected WebSocketConnection WebSocketConnection { get; }

        protected IEnvelopeService EnvelopeService { get; }

      
        /// <summary>
        /// Derived classes pass a handler that takes the reply envelope and a failure flag.
        /// </summary>
        protected void SendEnvelope(Envelope envelope, ReceivedEnvelopeCallbackDelegate callbackDelegate)
        {
            WebSocketConnection.SendMessage(envelope, callbackDelegate);
        }


    }
}
