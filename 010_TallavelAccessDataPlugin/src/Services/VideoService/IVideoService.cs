/*
 * Starts and stops camera streams and requests snapshots by camera entity name. Results of these
 * requests also come through the Answered and SnapshotRequestSuccessful events.
 */
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System;
using Ninject;

namespace Tallavel.Access.DataPlugin.Services.VideoService
{
    public interface IVideoService
    {
        event EventHandler<StreamResponseEventArgs> RequestStreamStartAnswered;
        event EventHandler<StreamResponseEventArgs> RequestStreamStopAnswered;
        event EventHandler<GenericResultEventArgs<bool>> SnapshotRequestSuccessful;
        [ItemNotNull, NotNull]
        AccessUser[] AccessUsers { get; }
        [NotNull]
        AccessUser AccessUser { get; }

        /// <summary>
        /// The caller supplies requestId and port. Stopping takes a streamId, which this method
        /// does not return.
        /// </summary>
        bool RequestStreamStart(int systemId, [NotNull] string cameraEntity, Guid requestId, int port);
        void RequestStreamStop(int systemId, [NotNull] string cameraEntity, Guid streamId);
        bool RequestSnapshot(string cameraEntity);
    }
}
