/*
 * A service message for file commands that adds nothing to the base; unlike its siblings its
 * constructor is public as well as Create.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class FileServiceMessage : BaseServiceMessage
    {
        public FileServiceMessage(MetaCommand command, int systemId, string content)
            : base(command, systemId, content)
        {
        }

        public static FileServiceMessage Create(MetaCommand command, int accessUserId, string content) => new FileServiceMessage(command, accessUserId, content);
    }
}
