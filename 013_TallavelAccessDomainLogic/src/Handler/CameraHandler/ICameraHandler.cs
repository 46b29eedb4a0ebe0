using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
    /// <summary>
    /// The cameras of the server with the user's local camera data (order, observation and scan
    /// lists, favourites).
    /// </summary>
    public interface ICameraHandler
    {
        ObservableCollection<CameraViewModel> Cameras { get; }

        Result AddToFavorites(CameraViewModel viewModel);

        Result RemoveFromFavorites(CameraViewModel viewModel);

        /// <summary>
        /// Brings cameraList in line with the cameras the filter selects.
        /// </summary>
        Result FilterCameraList(CameraListFilter filter, ObservableCollection<CameraViewModel> cameraList);

        /// <summary>
        /// Writes the changed camera data to the local database.
        /// </summary>
        Result StoreCameraData();
    }
}
