/*
 * A record command message; the private constructor leaves Create as the only way to build one,
 * and Create's accessUserId becomes SystemId.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class RecordServiceMessage : BaseServiceMessage
    {
        private RecordServiceMessage(MetaCommand command, int systemId, string content)
            : base(command, systemId, content)
        {
        }

        public static RecordServiceMessage Create(MetaCommand command, int accessUserId, string content) => new RecordServiceMessage(command, accessUserId, content);
    }
}
