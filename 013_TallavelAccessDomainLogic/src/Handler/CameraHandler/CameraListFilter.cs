namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
    /// <summary>
    /// Which cameras ICameraHandler.FilterCameraList selects: all (settings), those of the home
    /// area, the observation list or the scan list. The second names of a value are those the
    /// video and settings view models use.
    /// </summary>
    public enum CameraListFilter
    {
        Settings = 0,
        All = Settings,
        Observable = Settings,

        ActiveCameraArea = 1,
        ActiveCameras = ActiveCameraArea,
        VideoDoor = ActiveCameraArea,

        CameraObservation = 2,
        ObserveCameras = CameraObservation,
        SensorsEnabledCameraFilter = CameraObservation,

        CameraScan = 3,
        ScanCameras = CameraScan,
        AscCameras = CameraScan
    }
}
