using System;
using System.Collections.Generic;

namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    public interface ICameraHandler
    {
        event EventHandler<ListUpdatedEventArgs<CameraViewModel>> CameraListUpdated;

        event EventHandler<ListUpdatedEventArgs<SnapshotViewModel>> SnapshotViewModelListUpdated;

        IReadOnlyCollection<CameraViewModel> CurrentCameras { get; }

        IReadOnlyCollection<SnapshotViewModel> CurrentSnapshots { get; }

        void LoadCameras();

        void LoadSnapshots();

        void Reset();

        /// <summary>
        /// Snapshot requests name a system and camera entity; SnapshotViewModelListUpdated signals
        /// list changes.
        /// </summary>
        void MakeSnapshot(int systemId, string cameraEntityId);

        void RemoveSnapshot(SnapshotViewModel snapshot);

        void RemoveSnapshot(SnapshotViewModel[] snapshotViewModel);

        void StoreCameraInfo();

        void Init();

        void AddToObservedCameras(CameraViewModel addedCmv);

        void RemoveFromObservedCameras(CameraViewModel removedCmv);
    }

    /// <summary>
    /// No explicit values; VideoAvailable is 0 and therefore the default.
    /// </summary>
    public enum VideoAvailability
    {
        VideoAvailable,
        Blocked,
        Timeout,

        // Names the view models use. A stream that is not known yet, and the camera area with no
        // camera or no service, are states of their own.
        Available = VideoAvailable,
        Unavailable = Blocked,
        NoVideoAvailable = Blocked,
        NotSupported = Blocked,
        Undefined = 3,
        NoAvailableCameras = 4,
        NoService = 5,
    }
}
