using System;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// Status update for a camera (online or offline)
    /// </summary>
    public class CameraOnlineStatusUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Inits the EventArgs instance
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isOnline"></param>
        public CameraOnlineStatusUpdatedEventArgs(string key, bool isOnline)
        {
            // Both values are fixed at construction because the properties have no setters. Key is
            // stored as given, without a null check.
            this.Key = key;
            this.IsOnline = isOnline;
        }

        /// <summary>
        /// The camera key <see cref="Video.Rendering.CameraViewModelBase.Key"/>
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// True if the camera is now online, false otherwise
        /// </summary>
        public bool IsOnline { get; }

        /// <summary>
        /// Creates a new <see cref="CameraOnlineStatusUpdatedEventArgs"/>.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isOnline"></param>
        /// <returns></returns>
        public static CameraOnlineStatusUpdatedEventArgs Create(string key, bool isOnline)
            => new CameraOnlineStatusUpdatedEventArgs(key, isOnline);
    }

}
