/*
 * Pairs a client command with a callback that stays registered for every matching incoming
 * envelope, optionally narrowed by a target, state point type and record table held in a separate
 * details object. WebSocketConnection calls a callback without details for every envelope of its
 * command, and one with details only when all three values equal the envelope's.
 */
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    internal class PermanentCallback
    {
        public PermanentCallback(WebSocketClientCommand command,
                                 ReceivedEnvelopeCallbackDelegate callback)
        {
            Command = command;
            Callback = callback;
        }

        public WebSocketClientCommand Command { get; }
        public ReceivedEnvelopeCallbackDelegate Callback { get; }
        /// <summary>
        /// Created up front so it is never null; callers narrow the callback by setting its
        /// properties after construction.
        /// </summary>
        public PermanentCallbackData CallbackDetails { get; } = new PermanentCallbackData();

        public bool HasDetails
        {
            get
            {
                return CallbackDetails.HasDetails;
            }
        }

        public override string ToString()
        {
            return string.Format("Command {0}, CallbackDetails: {1}", Command, CallbackDetails);
        }
    }

    internal class PermanentCallbackData
    {
        public Protocol.Payload.SubscriptionTargets Target { get; set; }
        public Protocol.Payload.StatePointType StatePointType { get; set; }
        public RecordTableType Table { get; set; }

        public bool HasDetails
        {
            get
            {
                return Target != Protocol.Payload.SubscriptionTargets.None
                    || StatePointType != Protocol.Payload.StatePointType.None
                    || Table != RecordTableType.None;
            }
        }

        public override string ToString()
        {
            return string.Format("Target: {0}, StatePointType: {1}, Table {2}", Target, StatePointType, Table);
        }
    }
}
