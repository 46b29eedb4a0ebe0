namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  /// <summary>
  /// State of a camera as the camera lists show it. Unknown, also named CAM_STATE_NO_COLOR (shown
  /// without a status colour), stands for a camera whose status is not known.
  /// </summary>
  public enum CameraState
  {
    Unknown,
    Offline,
    Idle,
    Starting,
    Online,
    Call,
    CAM_STATE_NO_COLOR = Unknown
  }
}
