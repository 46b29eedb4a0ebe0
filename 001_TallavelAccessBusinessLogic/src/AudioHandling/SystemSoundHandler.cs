/*
 * Each public jingle call maps to a file name and goes through one Play routine, which reads the
 * audio settings anew on every call, so a changed device, switch or volume applies from the next
 * jingle on. The one injected AudioPlayer is reused for every jingle and is disposed together with
 * this handler.
 */
using System;
using System.IO;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Plays the jingles from the "jingles" folder of the installation, for example
    /// "jingles\Logon.wav", on the ring tone device at the jingle volume. Nothing plays while
    /// jingles are disabled, without a device, or when the file is missing. A jingle replaces the
    /// one playing.
    /// </summary>
    internal class SystemSoundHandler : ISystemSoundHandler, IDisposable
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISettingsHandler settingsHandler;
        private readonly AudioPlayer audioPlayer;
        private readonly string jingleFolder;

        public SystemSoundHandler(IBusinessHandlerFactory businessHandlerFactory, AudioPlayer audioPlayer, AppCommons appCommons)
        {
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.audioPlayer = audioPlayer;
            // A null ExecutingFolder gives the relative path "jingles", which File.Exists resolves
            // against the current directory.
            jingleFolder = Path.Combine(appCommons.ExecutingFolder ?? string.Empty, "jingles");
        }

        public void PlayLogonJingle() => Play("Logon");

        public void PlayLogoffJingle() => Play("Logoff");

        public void PlayMessageJingle() => Play("Message");

        public void PlayWarningJingle() => Play("Warning");

        public void PlayAlarmJingle() => Play("Alarm");

        public void Dispose()
        {
            audioPlayer.Dispose();
        }

        private void Play(string jingle)
        {
            var audioSettings = settingsHandler.AudioSettings;
            if (!audioSettings.EnableJingles || audioSettings.RenderDevice == null)
            {
                logger.Debug("Jingles disabled or no render device, not playing '{0}'.", jingle);
                return;
            }

            var path = Path.Combine(jingleFolder, jingle + ".wav");
            if (!File.Exists(path))
            {
                logger.Warn("Jingle '{0}' not found.", path);
                return;
            }

            try
            {
                // Stop halts the jingle still sounding; Open then releases it and binds the new
                // file to the device with this Id, without looping.
                audioPlayer.Stop();
                audioPlayer.Open(path, audioSettings.RenderDevice.Id, false);
                // Set after Open so it reaches the new volume provider at once; AudioPlayer clamps
                // values outside 0 to 100.
                audioPlayer.Volume = audioSettings.JinglesVolume;
                audioPlayer.Play();
            }
            catch (Exception ex)
            {
                // Errors from finding the device or reading the file are only logged, so the
                // calling flow carries on without the sound.
                logger.Error(ex, "Unable to play jingle '{0}'.", path);
            }
        }
    }
}
