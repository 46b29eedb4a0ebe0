/*
 * Declares storage for camera data items looked up by a string key, with an Initialize and CleanUp
 * pair and an IsInitialized flag; each read, delete, update or create reports success as a bool.
 */
namespace Tallavel.Access.DomainLogic.Services.CameraDataStorageService;

public interface ICameraDataStorageService {

    bool IsInitialized { get; }

    void Initialize();

    void CleanUp();

    bool TryGetCameraDataItem(in string cameraKey, out CameraDataItem cameraDataItem);

    bool TryDeleteCameraDataItem(in CameraDataItem cameraDataItem);

    bool TryUpdateCameraDataItem(in CameraDataItem cameraDataItem);

    bool TryCreateCameraDataItem(CameraDataItem cameraDataItem);
}
