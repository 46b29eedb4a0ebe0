/*
 * Carries a socket wrapper and connection content instead of JSON text.
 */
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class ConnectionServiceMessage : BaseServiceMessage
    {
        internal ConnectionServiceMessage([NotNull]IWebSocketWrapper wrapper, ConnectionMessageContent messageContent)
            : base(MetaCommand.Default, 0, string.Empty)
        {
            // The base gets Default, system 0 and empty content, so JsonContent, MetaToken and
            // DataToken are null for every instance of this type.
            Wrapper = wrapper;
            MessageContent = messageContent;
        }

        public IWebSocketWrapper Wrapper { get; }

        public ConnectionMessageContent MessageContent { get; }

        public static ConnectionServiceMessage Create(IWebSocketWrapper wrapper, ConnectionMessageContent content) => new ConnectionServiceMessage(wrapper, content);
    }
}
