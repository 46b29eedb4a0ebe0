/*
 * Contract for a disposable voicemail player. StartPlayback takes a file path or a MemoryStream,
 * PlaybackPosition and the int PlaybackVolume can both be set, and two events cover position
 * changes and the finish.
 */
using System;
using System.IO;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    public interface IVoicemailAudioHandler : IDisposable
    {
        event EventHandler PlaybackPositionChanged;

        event EventHandler PlaybackFinished;

        int PlaybackVolume { get; set; }

        TimeSpan PlaybackPosition { get; set; }

        bool PlaybackActive { get; }

        void Init();

        void Reset();

        void StartPlayback(string filename);

        void StartPlayback(MemoryStream fileToPlay);

        void StopPlayback();

        void ResetVolumes();
    }
}
