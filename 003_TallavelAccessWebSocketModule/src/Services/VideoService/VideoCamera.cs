namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using System;

  /// <summary>
  /// A camera of the camera list: the base data (entity id, resolutions) plus its name, status,
  /// whether it may be observed, the cameras that can stand in for it and its running streams.
  /// Equality and hash code stay those of the base class, so a camera is identified by its entity
  /// id.
  /// </summary>
  public class VideoCamera : VideoCameraBase
  {
    public string DisplayName { get; set; } = string.Empty;

    public CameraStatus Status { get; set; }

    public bool Observable { get; set; }

    public string[] AlternateCameras { get; set; } = Array.Empty<string>();

    /// <summary>
    /// A camera that only exists for a while, for example for one call.
    /// </summary>
    public bool IsTemporary { get; set; }

    public CameraStream[] Streams { get; set; } = Array.Empty<CameraStream>();
  }
}
