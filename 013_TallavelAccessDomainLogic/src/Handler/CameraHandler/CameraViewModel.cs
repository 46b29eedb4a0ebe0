/*
 * Wraps a VideoCamera and a CameraDataItem for binding. Camera fields are read through the wrapped
 * camera, scan and observe settings are stored in CameraData, and every change raises a
 * property-changed notification. Each Update overload replaces one wrapped object and re-raises
 * notifications for the properties that depend on it.
 */
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Services.CameraDataStorageService;
using Tallavel.Access.WebSocketModule.Services.VideoService;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
 public class CameraViewModel : PropertyChangedImplementation
 {
  public ObservableCollection<ImageMemoryViewModel> ImageMemoryListing { get; } = new();

  public CameraViewModel(VideoCamera videoCamera)
  {
   WrappedCamera = videoCamera;
   // WrappedCamera must be assigned first, because Key reads WrappedCamera.EntityId to fill
   // CameraKey.
   CameraData = new CameraDataItem { CameraKey = Key };
  }

  public string Key => WrappedCamera.EntityId;

  public string DisplayName 
  {
   get {
    // DisplayName guards against a null camera; Key, IsObservable and CameraStatus do not.
    if (WrappedCamera == null 
     || string.IsNullOrEmpty(WrappedCamera.DisplayName))
    {
     return string.Empty;
    }

    return WrappedCamera.DisplayName;
   }
  }

  /// <summary>
  /// True for every state except Offline, including Call, so a busy camera also counts as online.
  /// </summary>
  public bool IsOnline => CameraStatus != WebSocketModule.Services.VideoService.CameraState.Offline;

  public bool IsBusy => CameraStatus == WebSocketModule.Services.VideoService.CameraState.Call;

  public bool IsFavorite 
  {
   get => isFavorite_;
   set
   {
    isFavorite_ = value;
    OnPropertyChanged(nameof(IsFavorite));
   } 
  }

  /// <summary>
  /// These setters write into the current CameraData; after Update(CameraDataItem), writes go to
  /// the new item.
  /// </summary>
  public bool IsScanned
  {
   get => CameraData.IsScanned;
   set
   {
    CameraData.IsScanned = value;
    OnPropertyChanged(nameof(IsScanned));
   }
  }

  public bool IsObserved
  {
   get => CameraData.IsObserved;
   set
   {
    CameraData.IsObserved = value;
    OnPropertyChanged(nameof(IsObserved));
   }
  }

  public int ObserveIndex
  {
   get => CameraData.ObserveIndex;
   set
   {
    CameraData.ObserveIndex = value;
    OnPropertyChanged(nameof(ObserveIndex));
   }
  }

  public int ScanIndex
  {
   get => CameraData.ScanIndex;
   set
   {
    CameraData.ScanIndex = value;
    OnPropertyChanged(nameof(ScanIndex));
   }
  }

  public bool IsObservable => WrappedCamera.Observable;

  public VideoAvailability VideoAvailability
  {
   get => videoAvailability_;
   set => SetProperty(ref videoAvailability_, value);
  }

  /// <summary>
  /// Converted from the wrapped camera's status on each read, so IsOnline and IsBusy follow it
  /// without stored state.
  /// </summary>
  public WebSocketModule.Services.VideoService.CameraState CameraStatus => WrappedCamera.Status.ToCameraState();

  public string[] AlternateCameras => WrappedCamera.AlternateCameras;

  /// <summary>
  /// A null wrapped camera counts as temporary.
  /// </summary>
  public bool IsTemporary => WrappedCamera == null || WrappedCamera.IsTemporary;

  internal VideoCamera WrappedCamera { get; set; }

  internal CameraDataItem CameraData { get; private set; }

  public override string ToString()
  {
   return $"[Camera: Id '{Key}', Name: '{DisplayName}', Status: '{CameraStatus}']";
  }

  /// <summary>
  /// Key, AlternateCameras and IsTemporary also read WrappedCamera but are not re-notified here.
  /// </summary>
  internal void Update(VideoCamera videoCamera)
  {
   WrappedCamera = videoCamera;

   OnPropertyChanged(nameof(DisplayName));
   OnPropertyChanged(nameof(IsObservable));
   OnPropertyChanged(nameof(CameraStatus));
   OnPropertyChanged(nameof(IsOnline));
   OnPropertyChanged(nameof(IsBusy));
  }

  internal void Update(CameraDataItem cameraData)
  {
   CameraData = cameraData;

   OnPropertyChanged(nameof(IsScanned));
   OnPropertyChanged(nameof(IsObserved));
   OnPropertyChanged(nameof(ObserveIndex));
   OnPropertyChanged(nameof(ScanIndex));
  }

  private bool isFavorite_ = false;
  /// <summary>
  /// Remains Blocked until a caller sets VideoAvailability.
  /// </summary>
  private VideoAvailability videoAvailability_ = VideoAvailability.Blocked;
 }
}
