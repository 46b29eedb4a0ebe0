namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.WebSocketMessageService
{
    using System;

    using Protocol;
    using Protocol.Payload;

    using WebSocketModule.Services.Common;

    /// <summary>
    /// A received message turned into an envelope. Guid and ClientCommand come from the envelope's
    /// meta, and Target, StatePointType and Table tell which permanent callbacks a pushed update is
    /// for. HasFailed marks a message that could not be typed; Envelope then holds only the meta,
    /// or is null when not even that could be read.
    /// </summary>
    internal class CreateEnvelopeResult
    {
        public bool HasFailed { get; set; }

        public Envelope Envelope { get; set; }

        public Guid Guid => Envelope?.Meta?.Guid ?? Guid.Empty;

        public WebSocketClientCommand ClientCommand => Envelope?.Meta?.Command ?? WebSocketClientCommand.None;

        public SubscriptionTargets Target { get; set; }

        public StatePointType StatePointType { get; set; }

        public RecordTableType Table { get; set; }
    }
}
