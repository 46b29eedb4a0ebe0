using System;
using System.Linq;
using Tallavel.Access.WebSocketModule.Services;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler
{
    /// <summary>
    /// Wraps a camera reported by the server; Update swaps the wrapped camera in place, so holders
    /// keep the same instance.
    /// </summary>
    internal sealed class VideoSource
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSource"/> class.
        /// </summary>
        /// <param name="wrappedVideoCameraBase">The wrapped video camera base.</param>
        public VideoSource(VideoCameraBase wrappedVideoCameraBase)
        {
            Update(wrappedVideoCameraBase);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the EntityId.
        /// </summary>
        public string EntityId => WrapperVideoCameraBase.EntityId;

        /// <summary>
        /// Gets the resolutions.
        /// </summary>
        public StreamResolution[] Resolutions =>
            WrapperVideoCameraBase?.Resolutions == null ? Array.Empty<StreamResolution>()
                                                        : WrapperVideoCameraBase.Resolutions;

        /// <summary>
        /// Gets the status.
        /// </summary>
        public CameraStatus Status => WrappedVideoCamera?.Status ?? CameraStatus.Offline;

        /// <summary>
        /// Gets a value indicating whether this <see cref="VideoSource"/> is observable.
        /// </summary>
        public bool Observable => WrappedVideoCamera?.Observable ?? false;

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        public string DisplayName => WrappedVideoCamera?.DisplayName ?? String.Empty;

        /// <summary>
        /// Gets the streams.
        /// </summary>
        public CameraStream[] Streams => WrappedVideoCamera?.Streams ?? Array.Empty<CameraStream>();

        /// <summary>
        /// Gets the alternate cameras.
        /// </summary>
        public string[] AlternateCameras => WrappedVideoCamera?.AlternateCameras ?? Array.Empty<string>();

        /// <summary>
        /// Gets a value indicating whether this instance has media information.
        /// </summary>
        public bool HasMediaInfo
        {
            get
            {
                // Only the first stream is checked for media info; later streams do not count.
                if (!Streams.Any()) {
                    return false;
                }

                return Streams[0].MediaInfo != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VideoSource"/> is porter station.
        /// </summary>
        public bool IsPortersCamera { get; set; }

        /// <summary>
        /// Gets a value indicating whether [is stream camera online].
        /// </summary>
        public bool IsStreamCameraOnline
        {
            get
            {
                if (Streams.Length == 0) {
                    return false;
                }

                // Only the first stream that has endpoints is examined. Example: streams with no
                // endpoints, then porter-only endpoints, then an agent endpoint give false,
                // because the porter-only one is picked.
                var agentStream = Streams.FirstOrDefault(x => x.EndPoints is { Length: > 0 });
                if (agentStream != null)
                {
                    return agentStream.EndPoints.Any(x => x.EndPointType == EndPointType.Agent);
                }

                return false;

            }
        }

        /// <summary>
        /// Null when the wrapped base is not a VideoCamera; status, observability, name, streams
        /// and alternates then fall back to Offline, false and empty values.
        /// </summary>
        internal VideoCamera? WrappedVideoCamera { get; private set; }

        internal VideoCameraBase WrapperVideoCameraBase { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the specified wrapped video camera.
        /// </summary>
        /// <param name="wrappedVideoCameraBase">The wrapped video camera base.</param>
        public void Update(VideoCameraBase wrappedVideoCameraBase)
        {
            WrapperVideoCameraBase = wrappedVideoCameraBase;
            // Clearing on a non-VideoCamera base keeps no status or streams from an earlier
            // camera.
            if (wrappedVideoCameraBase is VideoCamera videoCamera)
            {
                WrappedVideoCamera = videoCamera;
            }

            else
            {
                WrappedVideoCamera = null;
            }
        }

        #endregion
    }
}
