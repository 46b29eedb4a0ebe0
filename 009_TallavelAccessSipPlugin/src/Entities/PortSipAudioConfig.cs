using JetBrains.Annotations;
using System;
using System.Linq;

namespace Tallavel.Access.SipPlugin.Entities
{
  /// <summary>
  /// Contains all the relevant settings for PortSIP
  /// </summary>
  internal class PortSipAudioConfig
  {
    /// <summary>
    /// Public constructor initializing the <see cref="PortSipAudioConfig"/>
    /// </summary>
    public PortSipAudioConfig()
    {
      // If listing or picking a real device throws, including First() on an empty list, both
      // devices switch to virtual ones and EnableVirtualAudioDevices records that. If the virtual
      // lookup also throws, construction fails.
      try
      {
        EnableVirtualAudioDevices = false;

        this.SelectedRenderDevice = AudioHelper.ListSpeakerDevices().First();
        this.SelectedCaptureDevice = AudioHelper.ListRecordingDevices().First();
      }
      catch (Exception)
      {
        //Use virtual audio device
        EnableVirtualAudioDevices = true;
        // The render device is replaced even if it was found before the capture lookup failed, so
        // both always come from the same source.
        this.SelectedRenderDevice = AudioHelper.ListSpeakerDevices(true).First();
        this.SelectedCaptureDevice = AudioHelper.ListRecordingDevices(true).First();
      }
    }

    /// <summary>
    /// Gets/sets the playback device used by speakers.
    /// </summary>
    [CanBeNull]
    public AudioDevice SelectedRenderDevice
    {
      get; set;
    }

    /// <summary>
    /// Gets/sets the record device used by microphones.
    /// </summary>
    [CanBeNull]
    public AudioDevice SelectedCaptureDevice
    {
      get; set;
    }

    /// <summary>
    /// Gets or sets the render volume used on all render devices.
    /// </summary>
    public byte RenderVolume { get; set; } = 128;

    /// <summary>
    /// Gets or sets the capture volume used on all capture devices.
    /// </summary>
    public byte CaptureVolume { get; set; } = 128;

    /// <summary>
    ///  Gets/sets whether to use Acoustic Echo Cancellation.
    /// </summary>
    public bool UseAec { get; set; }

    /// <summary>
    /// Gets/sets whether to use Automatic Gain Control.
    /// </summary>
    public bool UseAgc { get; set; }

    /// <summary>
    /// Gets/sets whether to use Noise Suppression.
    /// </summary>
    public bool UseAns { get; set; }

    /// <summary>
    /// Gets/sets whether to use Silence Suppression.
    /// </summary>
    public bool UseCng { get; set; }

    /// <summary>
    /// Gets/sets whether to use Voice Activity Detection.
    /// </summary>
    public bool UseVad { get; set; }

    /// <summary>
    /// Gets/sets whether virtual audio devices are used.
    /// </summary>
    public bool EnableVirtualAudioDevices { get; set; }
  }
}
