/*
 * Describes one change to the camera list: the kind of change plus the affected camera. The
 * constructor is private, so instances come only from the two Create factories. The string
 * overload builds a VideoCamera that has only its EntityId set, for cases where nothing but the
 * entity id is at hand.
 */
namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
  using JetBrains.Annotations;

  public class CameraListUpdateReceivedEventArgs
  {
    private CameraListUpdateReceivedEventArgs(CameraListUpdateType updateType, VideoCamera camera)
    {
      UpdateType = updateType;
      Camera     = camera;
    }

    public CameraListUpdateType UpdateType { get; }
    public VideoCamera          Camera     { get; }

    [System.Diagnostics.CodeAnalysis.SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public static CameraListUpdateReceivedEventArgs Create(CameraListUpdateType updateType, [NotNull] VideoCamera camera)
      => new CameraListUpdateReceivedEventArgs( updateType, camera );

    /// <summary>
    /// The camera built here has every property except EntityId at its default.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public static CameraListUpdateReceivedEventArgs Create(CameraListUpdateType updateType, [NotNull] string cameraEntity)
      => new CameraListUpdateReceivedEventArgs( updateType, new VideoCamera { EntityId = cameraEntity } );
  }
}
