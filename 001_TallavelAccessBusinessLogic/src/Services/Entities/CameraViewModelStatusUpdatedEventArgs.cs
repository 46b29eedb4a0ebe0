using System;
using Tallavel.Access.BusinessLogic.VideoHandling;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// Event data for a camera status change, identified by system id and entity. It is read-only
    /// once created.
    /// </summary>
    public class CameraViewModelStatusUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private CameraViewModelStatusUpdatedEventArgs(int systemId, string entity, CameraStatus status)
        {
            SystemId = systemId;
            Entity = entity;
            Status = status;
        }

        /// <summary>
        /// The system id.
        /// </summary>
        public int SystemId { get; }

        /// <summary>
        /// The entity.
        /// </summary>
        public string Entity { get; }

        /// <summary>
        /// The camera status.
        /// </summary>
        public CameraStatus Status { get; }

        /// <summary>
        /// Creates a new <see cref="CameraViewModelStatusUpdatedEventArgs"/>
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="entity"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static CameraViewModelStatusUpdatedEventArgs Create(int systemId, string entity, CameraStatus status)
            => new CameraViewModelStatusUpdatedEventArgs(systemId, entity, status);
    }

}
