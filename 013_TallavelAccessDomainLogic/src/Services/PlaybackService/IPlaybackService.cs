/*
 * Declares a disposable audio player that starts a file by path, optionally looping, and stops it.
 * It has a settable output device, volume, position and position tracking, and it raises events
 * for errors, stops and position changes.
 */
namespace Tallavel.Access.DomainLogic.Services.PlaybackService;

using System;

using Miscellaneous;

public interface IPlaybackService : IDisposable {

    event EventHandler<AudioPlayerErrorOccurredEventArgs>? AudioPlayerErrorOccurred;

    event EventHandler? PlaybackStopped;

    event EventHandler? PlaybackPositionChanged;

    PlaybackState State { get; }

    AudioDevice PlaybackDevice { get; set; }

    int Volume { get; set; }

    TimeSpan Length { get; }

    TimeSpan Position { get; set; }

    bool TrackPosition { get; set; }

    Result StartPlayback(in string filePath, in bool looping = false);

    Result StopPlayback();
}
