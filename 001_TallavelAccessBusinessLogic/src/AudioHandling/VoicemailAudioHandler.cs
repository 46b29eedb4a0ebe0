/*
 * Plays voice messages through a shared AudioPlayer and reports their progress. The constructor
 * hooks the player's PlaybackStopped and the timer's Elapsed. Start picks the voice box render
 * device, or else the general render device, stops what plays, opens the new source without
 * looping, plays it and starts the 250 ms position timer. When the player stops, whether at the
 * end, on Stop or on an error, the timer halts and one last position change is raised, then
 * PlaybackFinished. Reset and Dispose stop playback and dispose the player; a later StartPlayback
 * opens it anew.
 */
using System;
using System.IO;
using System.Timers;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.Logging;
using PlaybackState = CSCore.SoundOut.PlaybackState;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Plays voice messages on the voice box device (the ring tone device when none is set). The
    /// volume starts at the voice box volume of the settings; changes are not stored. While
    /// playing, the position is reported four times a second.
    /// </summary>
    internal class VoicemailAudioHandler : IVoicemailAudioHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISettingsHandler settingsHandler;
        private readonly AudioPlayer audioPlayer;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so PlaybackPositionChanged
        /// handlers do not run on the UI thread.
        /// </summary>
        private readonly Timer positionTimer = new Timer(250) { AutoReset = true };

        public VoicemailAudioHandler(IBusinessHandlerFactory businessHandlerFactory, AudioPlayer audioPlayer)
        {
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.audioPlayer = audioPlayer;
            audioPlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
            positionTimer.Elapsed += PositionTimer_Elapsed;
            // Nothing is open yet; AudioPlayer keeps the volume, clamped to 0 to 100, for the next
            // Open.
            ResetVolumes();
        }

        public event EventHandler PlaybackPositionChanged;

        public event EventHandler PlaybackFinished;

        public int PlaybackVolume
        {
            get => audioPlayer.Volume;
            // AudioPlayer clamps the value, so 150 becomes 100. The settings are not written.
            set => audioPlayer.Volume = value;
        }

        public TimeSpan PlaybackPosition
        {
            get => audioPlayer.Position;
            // Has no effect while nothing is open.
            set => audioPlayer.Position = value;
        }

        public bool PlaybackActive => audioPlayer.PlaybackState == PlaybackState.Playing;

        /// <summary>
        /// Prepares for a page showing the voice messages: nothing plays, the volume is the stored
        /// one.
        /// </summary>
        public void Init()
        {
            StopPlayback();
            ResetVolumes();
        }

        /// <summary>
        /// Stops and releases the message opened last.
        /// </summary>
        public void Reset()
        {
            StopPlayback();
            audioPlayer.Dispose();
        }

        public void StartPlayback(string filename)
        {
            Start(deviceId => audioPlayer.Open(filename, deviceId, false), filename);
        }

        public void StartPlayback(MemoryStream fileToPlay)
        {
            // AudioPlayer rewinds this stream to 0 and copies it, which leaves the caller's stream
            // at its end.
            Start(deviceId => audioPlayer.Open(fileToPlay, deviceId, false), "stream");
        }

        public void StopPlayback()
        {
            positionTimer.Stop();
            audioPlayer.Stop();
        }

        public void ResetVolumes()
        {
            PlaybackVolume = settingsHandler.AudioSettings.VoiceBoxVolume;
        }

        public void Dispose()
        {
            Reset();
        }

        private void Start(Action<string> open, string source)
        {
            var device = settingsHandler.AudioSettings.VoiceBoxRenderDevice ?? settingsHandler.AudioSettings.RenderDevice;
            if (device == null)
            {
                logger.Warn("No render device for voice messages, not playing '{0}'.", source);
                return;
            }

            try
            {
                // Stopping first halts the timer, so no position event reports the old message
                // while the new one opens. Opening then closes the old message.
                StopPlayback();
                open(device.Id);
                audioPlayer.Play();
                positionTimer.Start();
                logger.Debug("Playing voice message '{0}'.", source);
            }
            catch (Exception ex)
            {
                // Errors such as a missing device or an unreadable file are only logged. The
                // caller sees no exception.
                logger.Error(ex, "Unable to play voice message '{0}'.", source);
            }
        }

        private void PositionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PlaybackPositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void AudioPlayer_PlaybackStopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            positionTimer.Stop();
            // A final position event lets listeners show where playback stopped.
            PlaybackPositionChanged?.Invoke(this, EventArgs.Empty);
            PlaybackFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
