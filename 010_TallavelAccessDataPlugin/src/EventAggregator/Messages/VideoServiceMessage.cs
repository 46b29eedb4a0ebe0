/*
 * A video command message with a guid; it relies on the base for parsing, so empty content is
 * allowed and leaves the tokens null.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class VideoServiceMessage : BaseServiceMessage
    {
        private VideoServiceMessage(MetaCommand command, int systemId, string content, string guid)
            : base(command, systemId, content)
        {
            Guid = guid;
        }

        public string Guid { get; }

        public static VideoServiceMessage Create(MetaCommand command, int accessUserId, string content, string guid) => new VideoServiceMessage(command, accessUserId, content, guid);
    }
}
