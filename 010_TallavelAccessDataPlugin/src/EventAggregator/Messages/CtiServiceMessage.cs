/*
 * Service message for assistant-call envelopes. It adds a Guid to the base command, id and
 * content, and is built only through Create. Guid.Parse throws if the text is not a valid GUID.
 */
using System;
using Tallavel.Access.DataPlugin.AccessMessages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class CtiServiceMessage : BaseServiceMessage
    {
        private CtiServiceMessage(MetaCommand command, int systemId, string content, string guid) : base(command,
            systemId, content)
        {
            Guid = Guid.Parse(guid);
        }

        public Guid Guid { get; }

        public static CtiServiceMessage Create(MetaCommand command, int accessUserId, string content, string guid)
        {
            return new CtiServiceMessage(command, accessUserId, content, guid);
        }
    }
}
