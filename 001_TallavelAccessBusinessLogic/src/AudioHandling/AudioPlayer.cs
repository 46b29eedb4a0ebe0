using System;
using System.IO;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Tallavel.Access.Logging;
using PlaybackState = CSCore.SoundOut.PlaybackState;
using PlaybackStoppedEventArgs = CSCore.SoundOut.PlaybackStoppedEventArgs;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Plays one sound file or WAV stream at a time on an audio endpoint of the system, once or in
    /// a loop. Each Open replaces what was opened before; Dispose releases it, and a later Open
    /// starts anew.
    /// </summary>
    public class AudioPlayer : IDisposable
    {
        /// <summary>
        /// Latency of the shared-mode output in milliseconds.
        /// </summary>
        private const int Latency = 100;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly object bolt = new object();
        private IWavePlayer wavePlayer;
        private WaveStream reader;
        private VolumeSampleProvider volumeProvider;
        private int volume = 50;

        /// <summary>
        /// Raised when the sound ended, was stopped or failed; the error, if any, is in the
        /// arguments.
        /// </summary>
        public event EventHandler<PlaybackStoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState
        {
            get
            {
                lock (bolt)
                {
                    return wavePlayer?.PlaybackState == NAudio.Wave.PlaybackState.Playing ? PlaybackState.Playing : PlaybackState.Stopped;
                }
            }
        }

        /// <summary>
        /// 0 to 100; kept for the next Open when nothing is open.
        /// </summary>
        public int Volume
        {
            get => volume;
            set
            {
                lock (bolt)
                {
                    volume = Math.Max(0, Math.Min(100, value));
                    if (volumeProvider != null)
                    {
                        volumeProvider.Volume = volume / 100f;
                    }
                }
            }
        }

        /// <summary>
        /// The play position in the opened sound, zero when nothing is open.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                lock (bolt)
                {
                    return reader?.CurrentTime ?? TimeSpan.Zero;
                }
            }

            set
            {
                lock (bolt)
                {
                    if (reader != null)
                    {
                        reader.CurrentTime = value;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a sound file (WAV, MP3, ...) on the endpoint with this id.
        /// </summary>
        public void Open(string path, string deviceId, bool loop)
        {
            Open(new AudioFileReader(path), deviceId, loop);
            logger.Debug("Opened '{0}' on '{1}', loop '{2}'.", path, deviceId, loop);
        }

        /// <summary>
        /// Opens WAV data; the bytes are copied, so the caller keeps its stream.
        /// </summary>
        public void Open(Stream wavData, string deviceId, bool loop)
        {
            var copy = new MemoryStream();
            wavData.Position = 0;
            wavData.CopyTo(copy);
            copy.Position = 0;
            Open(new WaveFileReader(copy), deviceId, loop);
        }

        public void Play()
        {
            lock (bolt)
            {
                if (wavePlayer == null)
                {
                    throw new InvalidOperationException("Nothing opened to play.");
                }

                wavePlayer.Play();
            }
        }

        /// <summary>
        /// Does nothing when nothing plays.
        /// </summary>
        public void Stop()
        {
            IWavePlayer player;
            lock (bolt)
            {
                player = wavePlayer;
            }

            if (player != null && player.PlaybackState != NAudio.Wave.PlaybackState.Stopped)
            {
                player.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        protected virtual void OnPlaybackStopped(PlaybackStoppedEventArgs e)
        {
            PlaybackStopped?.Invoke(this, e);
        }

        private void Open(WaveStream source, string deviceId, bool loop)
        {
            IWavePlayer player;
            try
            {
                using (var enumerator = new MMDeviceEnumerator())
                {
                    player = new WasapiOut(enumerator.GetDevice(deviceId), AudioClientShareMode.Shared, true, Latency);
                }
            }
            catch
            {
                source.Dispose();
                throw;
            }

            Close();

            lock (bolt)
            {
                reader = source;
                volumeProvider = new VolumeSampleProvider(new LoopStream(source, loop).ToSampleProvider())
                {
                    Volume = volume / 100f
                };
                wavePlayer = player;
                wavePlayer.PlaybackStopped += WavePlayer_PlaybackStopped;
                wavePlayer.Init(volumeProvider);
            }
        }

        private void Close()
        {
            IWavePlayer player;
            WaveStream source;
            lock (bolt)
            {
                player = wavePlayer;
                source = reader;
                wavePlayer = null;
                reader = null;
                volumeProvider = null;
            }

            if (player != null)
            {
                player.PlaybackStopped -= WavePlayer_PlaybackStopped;
                player.Stop();
                player.Dispose();
            }

            source?.Dispose();
        }

        private void WavePlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                logger.Warn(e.Exception, "Playback stopped with an error.");
            }

            OnPlaybackStopped(new PlaybackStoppedEventArgs(e.Exception));
        }

        /// <summary>
        /// Starts its source again at the end while looping; otherwise it ends with the source.
        /// </summary>
        private sealed class LoopStream : WaveStream
        {
            private readonly WaveStream source;
            private readonly bool loop;

            public LoopStream(WaveStream source, bool loop)
            {
                this.source = source;
                this.loop = loop;
            }

            public override WaveFormat WaveFormat => source.WaveFormat;

            public override long Length => source.Length;

            public override long Position
            {
                get => source.Position;
                set => source.Position = value;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var total = 0;
                while (total < count)
                {
                    var read = source.Read(buffer, offset + total, count - total);
                    if (read == 0)
                    {
                        // An empty source would loop for ever.
                        if (!loop || source.Position == 0)
                        {
                            break;
                        }

                        source.Position = 0;
                    }

                    total += read;
                }

                return total;
            }
        }
    }
}
