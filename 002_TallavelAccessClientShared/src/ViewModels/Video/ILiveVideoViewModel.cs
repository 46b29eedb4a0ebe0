/*
 * Declares the video layouts and the contract a live video view model offers its view. That
 * contract is a VisibleCameras window over the full CameraViewModelList, with left and right
 * commands, first and last visible indexes, and page opening and closing calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;

namespace Tallavel.Access.ClientShared.ViewModels.Video
{
  public enum VideoDisplayMode
  {
    None,
    SingleVideoMode,
    HorizontalTwoVideoMode,
    VerticalTwoVideoMode,
    FourVideoMode,
  }

  public interface ILiveVideoViewModel
  {
    event EventHandler VisibleCamerasUpdated;

    ICommand LeftButtonCommand { get; }
    ICommand RightButtonCommand { get; }

    ObservableCollection<CameraViewModel> VisibleCameras { get; }
    List<CameraViewModel> CameraViewModelList { get; }

    int AvailableCameras { get; }
    int FirstVisibleCameraIndex { get; }
    int LastVisibleCameraIndex { get; }
    /// <summary>
    /// MaxVisibleCameras is the only settable property here, so the view can resize the window.
    /// </summary>
    int MaxVisibleCameras { get; set; }

    CameraListFilter CurrentCameraFilter { get; }

    bool CanScrollRight { get; }
    bool CanScrollLeft { get; }
    bool IsSnapshotPossible { get; }

    /// <summary>
    /// isShutDown defaults to false, so an ordinary page close can omit it.
    /// </summary>
    void PageClosing(bool isShutDown = false);
    void PageOpening();
    void UpdateVisibleCameras(CameraViewModel firstCameraViewModelToDisplay);
  }
}
