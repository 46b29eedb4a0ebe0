// Stand-in for the playback types of CSCore.SoundOut (not served by NuGet), written for this project from its
// callers.
using System;

namespace CSCore.SoundOut
{
    public enum PlaybackState
    {
        Stopped,
        Playing
    }

    /// <summary>Data of the event raised when playback stops; carries the error that stopped it, if any.</summary>
    public class PlaybackStoppedEventArgs : EventArgs
    {
        public PlaybackStoppedEventArgs(Exception exception = null)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
