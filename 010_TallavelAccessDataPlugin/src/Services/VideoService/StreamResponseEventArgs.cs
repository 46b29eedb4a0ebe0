/*
 * Carries the outcome of a stream request to event handlers: which system and stream it concerns
 * and whether it succeeded; all three values are read-only once constructed.
 */
using JetBrains.Annotations;
using System;

namespace Tallavel.Access.DataPlugin.Services.VideoService
{
    public class StreamResponseEventArgs: EventArgs
    {
        public int SystemId { get; }
        public Guid StreamGuid { get; }

        public bool Result { get; }

        public StreamResponseEventArgs(int systemId, Guid streamGuid, bool result)
        {
            SystemId = systemId;
            StreamGuid = streamGuid;
            Result = result;
        }

        /// <summary>
        /// Result defaults to false, so a caller that omits it reports a failed response.
        /// </summary>
        [NotNull]
        public static StreamResponseEventArgs Create(int systemId, Guid streamGuid, bool result = false) =>
            new StreamResponseEventArgs(systemId, streamGuid, result);
    }
}
