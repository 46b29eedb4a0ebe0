/*
 * Plays short log-on and log-off jingles through the injected playback service and reports
 * completion through JinglePlaybackFinished. At construction it scans an audio/jingles folder
 * under the executing folder for .wav files and maps them to jingles by file-name prefix.
 * PlaybackJingle checks the shared audio settings and then, on a background task, confirms that
 * the render device is still listed, stops any current playback and starts the mapped file. Each
 * check that rejects a request goes through TriggerEventIfFail, so callers get the finished event
 * in those cases too, about half a second later. Successful playback ends through the playback
 * service's stopped or error events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using Tallavel.Basics.Extensions;
using AppCommons = Tallavel.Access.DomainLogic.Miscellaneous.AppCommons;
using SharedData = Tallavel.Access.DomainLogic.Handler.SharedData;

namespace Tallavel.Access.DomainLogic.Services.JinglePlaybackService
{
  internal sealed class SystemJinglePlaybackServiceImplementation : ISystemJinglePlaybackService, IDisposable
  {
    private readonly ILogger logger_;
    private readonly IPlaybackService playbackService_;
    private readonly SharedData sharedData_;
    private readonly AppCommons appCommons_;
    private readonly AudioDeviceProvider audioDeviceProvider_;

    private bool isDisposed_;
    /// <summary>
    /// Maps each jingle to the full path of its .wav file; it is filled once by
    /// InitJingleDictionary in the constructor.
    /// </summary>
    private readonly Dictionary<AvailableJingle, string> jingleDictionary_ = new Dictionary<AvailableJingle, string>();

    public SystemJinglePlaybackServiceImplementation(ILogger logger, IPlaybackService playbackService, SharedData sharedData, AppCommons appCommons, AudioDeviceProvider audioDeviceProvider)
    {
      logger_ = logger;
      playbackService_ = playbackService;
      sharedData_ = sharedData;
      appCommons_ = appCommons;
      audioDeviceProvider_ = audioDeviceProvider;

      // Both handlers are attached for the lifetime of this object and detached again in Dispose.
      playbackService_.AudioPlayerErrorOccurred += PlaybackServiceOnAudioPlayerErrorOccurred;
      playbackService_.PlaybackStopped += PlaybackService_PlaybackStopped;

      InitJingleDictionary();
    }

    public event EventHandler JinglePlaybackFinished;

    /// <summary>
    /// Set only once playback has actually reached the Playing state; the stop, error and failure
    /// paths reset it to None.
    /// </summary>
    public AvailableJingle CurrentJingle { get; private set; }

    public void PlaybackJingle(AvailableJingle availableJingle)
    {
      if (sharedData_.AudioSettings.NoDevicesAvailable)
      {
        logger_.Warn("No audio devices available, jingle will not be played!");
        TriggerEventIfFail();
        return;
      }

      if (sharedData_.AudioSettings.RenderDevice == null)
      {
        logger_.Warn("No render audio device set, jingle will not be played!");
        TriggerEventIfFail();
        return;
      }

      Task.Factory.StartNew(() =>
      {
        var audioDevices = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();
        // The stored render device is compared against a fresh device list, so a device that has
        // disappeared since the settings were saved is rejected here.
        var isRenderDeviceAvailable = audioDevices.Contains(device => Equals(device, sharedData_.AudioSettings.RenderDevice));
        if (!isRenderDeviceAvailable)
        {
          TriggerEventIfFail();
          return;
        }

        // This stop comes before the None check, so a request for None still ends a running
        // jingle.
        if (playbackService_.State == PlaybackState.Playing)
          playbackService_.StopPlayback();

        if (availableJingle == AvailableJingle.None)
        {
          TriggerEventIfFail();
          return;
        }

        if (!jingleDictionary_.ContainsKey(availableJingle))
        {
          logger_.Warn("No path for jingle [{0}] found in dictionary.", availableJingle);
          TriggerEventIfFail();
          return;
        }

        // Device and volume are taken from the shared settings on every call, so changes made
        // since the last jingle apply.
        playbackService_.PlaybackDevice = sharedData_.AudioSettings.RenderDevice;
        playbackService_.Volume = sharedData_.AudioSettings.JinglesVolume;

        // The key is known to exist at this point; TryGetJinglePath also rejects a stored path
        // that is empty.
        if (TryGetJinglePath(availableJingle, out var jinglePath))
        {
          logger_.Info("Starting playback of [{0}] jingle.", availableJingle);
          playbackService_.StartPlayback(jinglePath, false);
          
          // The Result returned by StartPlayback is not inspected; success is judged by reading
          // State straight after the call.
          if (playbackService_.State == PlaybackState.Playing)
            CurrentJingle = availableJingle;
          else TriggerEventIfFail();
        }
        else
        {
          logger_.Warn("No path for jingle [{0}] found in dictionary.", availableJingle);
          TriggerEventIfFail();
        }
      });
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Also disposes the playback service that was injected, so that instance cannot be used after
    /// this object is disposed.
    /// </summary>
    private void Dispose(bool dispose)
    {
      if (isDisposed_)
        return;

      if (dispose)
      {
        playbackService_.StopPlayback();

        playbackService_.AudioPlayerErrorOccurred -= PlaybackServiceOnAudioPlayerErrorOccurred;
        playbackService_.PlaybackStopped -= PlaybackService_PlaybackStopped;
        playbackService_.Dispose();
      }

      isDisposed_ = true;
    }

    private void OnJinglePlaybackFinished()
    {
      JinglePlaybackFinished?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Normal end of playback: logs the finished jingle, clears it and raises
    /// JinglePlaybackFinished.
    /// </summary>
    private void PlaybackService_PlaybackStopped(object sender, EventArgs e)
    {
      logger_.Debug("Playback of [{0}] finished.", CurrentJingle);
      CurrentJingle = AvailableJingle.None;
      OnJinglePlaybackFinished();
    }

    private void PlaybackServiceOnAudioPlayerErrorOccurred(object sender, AudioPlayerErrorOccurredEventArgs e)
    {
      logger_.Warn("Encountered an error while trying to play jingle [{0}]", CurrentJingle);
      CurrentJingle = AvailableJingle.None;
      OnJinglePlaybackFinished();
    }

    /// <summary>
    /// Returns false both for a jingle with no entry and for an entry whose path is empty.
    /// </summary>
    private bool TryGetJinglePath(AvailableJingle availableJingle, out string jinglePath)
    {
      jinglePath = string.Empty;
      if (jingleDictionary_.ContainsKey(availableJingle))
        jinglePath = jingleDictionary_[availableJingle];

      return !string.IsNullOrEmpty(jinglePath);
    }

    /// <summary>
    /// Prefix matching is case-sensitive; for example "Login_short.wav" maps to LogOn, "Logoff.wav"
    /// to LogOff, and any other name is ignored. A second file with the same prefix makes Add
    /// throw, and a missing folder makes GetFiles throw, either of which fails the constructor.
    /// </summary>
    private void InitJingleDictionary()
    {
      var jingleCollectionPath = Path.Combine(appCommons_.ExecutingFolder, "audio", "jingles");
      var filesFound = Directory.GetFiles(Path.Combine(jingleCollectionPath), "*.wav", SearchOption.TopDirectoryOnly);

      foreach (var fileFound in filesFound)
      {
        var fileName = Path.GetFileNameWithoutExtension(fileFound);
        if (fileName.StartsWith("Login"))
          jingleDictionary_.Add(AvailableJingle.LogOn, fileFound);
        else if (fileName.StartsWith("Logoff"))
          jingleDictionary_.Add(AvailableJingle.LogOff, fileFound);
      }
    }

    /// <summary>
    /// Runs on a task that no one awaits: it clears CurrentJingle, waits 500 ms and then raises the
    /// finished event, so the caller of PlaybackJingle is never blocked.
    /// </summary>
    private void TriggerEventIfFail()
    {
      var _ = Task.Factory.StartNew(async () =>
      {
        CurrentJingle = AvailableJingle.None;
        await Task.Delay(500);
        OnJinglePlaybackFinished();
      });
    }
  }
}
