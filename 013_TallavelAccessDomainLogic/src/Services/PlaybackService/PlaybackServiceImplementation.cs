/*
 * Plays WAV audio from a file or a memory stream on a chosen DirectSound device using NAudio, and
 * raises events for stop, error and position changes. Each start stops current playback, tears
 * down and rebuilds the DirectSoundOut for the current PlaybackDevice, builds an input chain of
 * reader, LoopedWaveStream and a WaveChannel32 used for volume, then initializes and plays it.
 * Volume is a percentage, where 100 maps to a gain of 1.0, applied to the WaveChannel32 held in
 * streamVolume_. When NAudio reports a stop, the handler stops the position timer and raises
 * either the error event or a final position event followed by PlaybackStopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using NAudio.Wave;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.PlaybackService
{
  internal class PlaybackServiceImplementation : IPlaybackService, IDisposable
  {
    private readonly ILogger logger_;
    /// <summary>
    /// Fires every 125 ms on a thread-pool thread while running; it is only started by a start call
    /// when TrackPosition is true.
    /// </summary>
    private readonly Timer positionTimer_ = new Timer(125);
    private IWavePlayer wavePlayer_;
    private AudioFileReader audioFileReader_;
    private WaveStream waveStream_;
    private WaveChannel32 streamVolume_;
    private int volume_;
    private bool disposedValue_;

    public event EventHandler<AudioPlayerErrorOccurredEventArgs> AudioPlayerErrorOccurred;
    public event EventHandler PlaybackStopped;
    public event EventHandler PlaybackPositionChanged;

    public PlaybackServiceImplementation(ILogger logger)
    {
      logger_ = logger;

      // Defaults to the first DirectSound device; with none it is null, and every start call then
      // fails.
      PlaybackDevice = AudioDeviceProvider.RetrievePlaybackAudioDevices().FirstOrDefault();

      positionTimer_.AutoReset = true;
      positionTimer_.Elapsed += PositionTimer_Elapsed;
    }

    public AudioDevice PlaybackDevice { get; set; }

    public int Volume
    {
      get => volume_;
      set
      {
        volume_ = value;
        UpdateStreamVolume(value);
      }
    }

    public PlaybackState State
    {
      // Paused, like any state other than Playing, is reported as Stopped.
      get => wavePlayer_ == null || wavePlayer_.PlaybackState != NAudio.Wave.PlaybackState.Playing ? PlaybackState.Stopped : PlaybackState.Playing;
    }

    public TimeSpan Length => waveStream_?.TotalTime ?? TimeSpan.Zero;

    public TimeSpan Position
    {
      get => State == PlaybackState.Playing && waveStream_ != null
        ? waveStream_.CurrentTime
        : TimeSpan.Zero;
      set { }
    }

    public bool TrackPosition { get; set; }

    public Result StartPlayback(in string filePath, in bool looping = false)
    {
      if (PlaybackDevice == null)
      {
        logger_.Warn("No playback device set");
        return Result.Fail("No device set.");
      }

      if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
      {
        logger_.Warn("File path was empty");
        return Result.Fail("No file to play given.");
      }

      // CreateWaveOut below also stops and disposes the old player; this stop only runs if it is
      // still playing.
      if (wavePlayer_ != null && wavePlayer_.PlaybackState == NAudio.Wave.PlaybackState.Playing)
        wavePlayer_.Stop();

      try
      {
        CreateWaveOut();
      }
      catch (Exception e)
      {
        logger_.Warn(e, "Encountered a problem while trying to create the playback device.");

        return Result.Fail("Encountered a problem while trying to create the playback device.");
      }

      if (wavePlayer_ == null)
      {
        logger_.Warn("WavePlayer could not be created.");
        return Result.Fail("WavePlayer could not be created.");
      }

      try
      {
        // CreateInputStream sets audioFileReader_ and streamVolume_, and returns the
        // WaveChannel32, so waveStream_ and streamVolume_ point to the same object.
        waveStream_ = CreateInputStream(in filePath, in looping);
        wavePlayer_.Init(waveStream_);
      }
      catch (Exception e)
      {
        waveStream_ = null;
        logger_.Warn(e, "Could not load the given file [{0}]", filePath);
        return Result.Fail("Could not load the given file");
      }

      logger_.Debug("Starting playback of [{0}]", filePath);

      // Reapplies the stored percentage, replacing the 0.5 gain set in CreateInputStream; for
      // example, 80 becomes a gain of 0.8. volume_ starts at 0, so a gain of 0 applies until a
      // caller sets Volume.
      Volume = volume_;
      wavePlayer_.Play();

      // TrackPosition is read only here, so changing it during playback does not start or stop the
      // timer.
      if (TrackPosition)
        positionTimer_.Start();

      return Result.Ok();
    }

    public Result PlayPlayback(in MemoryStream memoryStream, in bool looping = false)
    {
      if (PlaybackDevice == null)
      {
        logger_.Warn("No playback device set");
        return Result.Fail("No device set.");
      }

      if (memoryStream == null || memoryStream.Length == 0)
      {
        logger_.Warn("Passed stream was empty.");
        return Result.Fail("Passes stream was empty or null.");
      }

      if (wavePlayer_ != null && wavePlayer_.PlaybackState == NAudio.Wave.PlaybackState.Playing)
        wavePlayer_.Stop();

      try
      {
        CreateWaveOut();
      }
      catch (Exception e)
      {
        logger_.Warn(e, "Encountered a problem while trying to create the playback device.");
        return Result.Fail("Encountered a problem while trying to create the playback device.");
      }

      if (wavePlayer_ == null)
      {
        logger_.Warn("WavePlayer could not be created.");
        return Result.Fail("WavePlayer could not be created.");
      }

      try
      {
        // For memory streams the WaveChannel32 is added here; the file overload of
        // CreateInputStream builds it itself.
        streamVolume_ = new WaveChannel32(CreateInputStream(in memoryStream, in looping)) { PadWithZeroes = false };
        waveStream_ = streamVolume_;
        wavePlayer_.Init(waveStream_);
      }
      catch (Exception e)
      {
        waveStream_ = null;
        logger_.Warn(e, "Could not load the given memory stream");
        return Result.Fail("Could not load the given file");
      }

      logger_.Debug("Starting playback of passed 'MemoryStream'");

      Volume = volume_;
      wavePlayer_.Play();

      if (TrackPosition)
        positionTimer_.Start();

      return Result.Ok();
    }

    /// <summary>
    /// Returns Fail when nothing is playing; a successful stop arrives later at OnPlaybackStopped
    /// through NAudio's PlaybackStopped event.
    /// </summary>
    public Result StopPlayback()
    {
      if (wavePlayer_ == null || wavePlayer_.PlaybackState != NAudio.Wave.PlaybackState.Playing)
        return Result.Fail("Internal audio player was not in the correct state");

      logger_.Debug("Stopping playback"); ;
      wavePlayer_.Stop();

      return Result.Ok();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    Result IPlaybackService.StartPlayback(in string filePath, in bool looping) => StartPlayback(in filePath, in looping);

    /// <summary>
    /// Closes the player and reader and disposes the timer; disposal runs only once, guarded by
    /// disposedValue_.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposedValue_)
        return;

      if (disposing)
      {
        CloseWaveOut();

        if (positionTimer_ != null)
        {
          positionTimer_.Stop();
          positionTimer_.Elapsed -= PositionTimer_Elapsed;
          positionTimer_.Dispose();
        }
      }

      disposedValue_ = true;
    }

    protected virtual void OnAudioPlayerErrorOccurred(AudioPlayerErrorOccurredEventArgs e)
    {
      AudioPlayerErrorOccurred?.Invoke(this, e);
    }

    protected virtual void OnPlaybackStopped()
    {
      PlaybackStopped?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnPlaybackPositionChanged()
    {
      PlaybackPositionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void CreateWaveOut()
    {
      CloseWaveOut();

      // Opens the device by its GUID with a requested latency of 40 ms; the handler is detached
      // again in CloseWaveOut.
      wavePlayer_ = new DirectSoundOut(PlaybackDevice.Id, 40);
      wavePlayer_.PlaybackStopped += OnPlaybackStopped;
    }

    /// <summary>
    /// Releases the file reader and the player so that the next start begins with fresh objects; it
    /// is safe to call when nothing was created.
    /// </summary>
    private void CloseWaveOut()
    {
      wavePlayer_?.Stop();

      if (audioFileReader_ != null)
      {
        audioFileReader_.Dispose();
        audioFileReader_ = null;
      }

      if (wavePlayer_ == null)
        return;

      wavePlayer_.PlaybackStopped -= OnPlaybackStopped;
      wavePlayer_.Dispose();
      wavePlayer_ = null;
    }

    /// <summary>
    /// On error only AudioPlayerErrorOccurred is raised and PlaybackStopped is not. On a normal
    /// stop it raises a last position event, rewinds the file reader and clears waveStream_, so
    /// Length and Position read as zero afterwards.
    /// </summary>
    private void OnPlaybackStopped(object sender, StoppedEventArgs e)
    {
      logger_.Debug("Playback has stopped.");

      positionTimer_.Stop();

      if (e.Exception != null)
      {
        logger_.Warn(e.Exception, "Encountered a problem while trying to playback audio.");
        OnAudioPlayerErrorOccurred(AudioPlayerErrorOccurredEventArgs.Create());

        return;
      }

      OnPlaybackPositionChanged();
      
      if (audioFileReader_ != null)
        audioFileReader_.Position = 0;
      waveStream_ = null;
      OnPlaybackStopped();
    }

    private void PositionTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      OnPlaybackPositionChanged();
    }

    /// <summary>
    /// Before any stream has been built this is a no-op; the stored value is applied at the next
    /// start. For example, 75 gives a gain of 0.75.
    /// </summary>
    private void UpdateStreamVolume(int value)
    {
      if (streamVolume_ == null)
        return;

      const float percentToGain = 1f / 100f;
      streamVolume_.Volume = value * percentToGain;
    }

    /// <summary>
    /// Keeps the reader in audioFileReader_ so that CloseWaveOut can dispose it later.
    /// </summary>
    private WaveStream CreateInputStream(in string sourceFilePath, in bool loopStream)
    {
      audioFileReader_ = new AudioFileReader(sourceFilePath);
      var loopedWaveStream = new LoopedWaveStream(audioFileReader_, loopStream);
      streamVolume_ = new WaveChannel32(loopedWaveStream);
      streamVolume_.PadWithZeroes = false;

      streamVolume_.Volume = 0.5f;

      return streamVolume_;
    }

    /// <summary>
    /// ToArray copies the whole buffer whatever the stream's position, so playback works on its own
    /// copy and never reads the caller's stream again.
    /// </summary>
    internal static WaveStream CreateInputStream(in MemoryStream sourceStream, in bool loopStream)
    {
      var waveStream = new WaveFileReader(new MemoryStream(sourceStream.ToArray()));

      return new LoopedWaveStream(waveStream, loopStream);
    }
  }
}
