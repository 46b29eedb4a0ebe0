/*
 * Declares a disposable player for the built-in log-on and log-off jingles, which exposes the
 * current jingle and raises an event when playback ends.
 */
using System;

namespace Tallavel.Access.DomainLogic.Services.JinglePlaybackService {

    public interface ISystemJinglePlaybackService : IDisposable {
        AvailableJingle CurrentJingle { get; }

        event EventHandler? JinglePlaybackFinished;

        void PlaybackJingle(AvailableJingle availableJingle);
    }

    /// <summary>
    /// None is the first member, so it is the enum's default value of zero.
    /// </summary>
    public enum AvailableJingle {
        None,
        LogOn,
        LogOff
    }
}
