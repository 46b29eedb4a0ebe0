using JetBrains.Annotations;
using System;
using System.Linq;
using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.Entities;

namespace Tallavel.Access.SipPlugin.Services.ConfigService
{
  /// <summary>
  /// Writes settings into the shared PortSipAudioConfig and pushes them to every wrapper currently
  /// in the container; wrappers added later are not touched by these setters.
  /// </summary>
  internal class ConfigService : IConfigService
  {
    /// <summary>
    /// Object to track down logs by class.
    /// </summary>
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

    /// <summary>
    /// The <see cref="PortSipContainer"/> to access the <see cref="PortSipWrapper"/>
    /// </summary>
    private readonly PortSipContainer container;

    /// <summary>
    /// The <see cref="PortSipAudioConfig"/>
    /// </summary>
    private readonly PortSipAudioConfig audioConfig;

    /// <summary>
    /// Public constructor, make sure to initialize
    /// </summary>
    /// <param name="container">The <see cref="PortSipContainer"/> holding the <see cref="PortSipWrapper"/>s</param>
    /// <param name="audioConfig">Audiosettings of the portsip.dll</param>
    public ConfigService([NotNull] PortSipContainer container, [NotNull] PortSipAudioConfig audioConfig)
    {
      this.container = container;
      this.audioConfig = audioConfig;
    }

    /// <summary>
    /// Gets all available <see cref="AudioDevice">Capture Devices.</see>
    /// </summary>
    public AudioDevice[] AvailableCaptureDevices => AudioHelper.ListRecordingDevices();

    /// <summary>
    /// Gets all available <see cref="AudioDevice">Render Devices.</see>
    /// </summary>
    public AudioDevice[] AvailableRenderDevices => AudioHelper.ListSpeakerDevices();

    /// <summary>
    /// Gets or sets the selected <see cref="AudioDevice">render Device.</see>
    /// </summary>
    public AudioDevice SelectedRenderDevice
    {
      get
      {
        return this.audioConfig.SelectedRenderDevice;
      }

      set
      {
        // Null is ignored, so a selected device cannot be cleared through this property.
        if (value == null)
        {
          return;
        }

        this.audioConfig.SelectedRenderDevice = value;
        // This only fills the other direction when it is null; it does not apply either device to
        // any wrapper.
        this.UpdateAudioDevices();
      }
    }

    /// <summary>
    /// Gets or sets the selected <see cref="AudioDevice">capture Device.</see>
    /// </summary>
    public AudioDevice SelectedCaptureDevice
    {
      get
      {
        return this.audioConfig.SelectedCaptureDevice;
      }

      set
      {
        if (value == null)
        {
          return;
        }

        this.audioConfig.SelectedCaptureDevice = value;
        this.UpdateAudioDevices();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable Acoustic Echo Cancellation.
    /// </summary>
    public bool EnableAec
    {
      get
      {
        return this.audioConfig.UseAec;
      }

      set
      {
        this.audioConfig.UseAec = value;
        logger.Trace("AEC enabled '{0}'", value);

        // The config is stored before the loop, so it holds the new value even if a wrapper call
        // throws partway through.
        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.PortSipSdkLib.enableAEC(value);
        });
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable Automatic Gain Control.
    /// </summary>
    public bool EnableAgc
    {
      get
      {
        return this.audioConfig.UseAgc;
      }

      set
      {
        this.audioConfig.UseAgc = value;
        logger.Trace("AGC enabled '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.PortSipSdkLib.enableAGC(value);
        });
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable Noise Suppression.
    /// </summary>
    public bool EnableAns
    {
      get
      {
        return this.audioConfig.UseAns;
      }

      set
      {
        this.audioConfig.UseAns = value;
        logger.Trace("ANS enabled '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.PortSipSdkLib.enableANS(value);
        });
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable Silence Suppression.
    /// </summary>
    public bool EnableCng
    {
      get
      {
        return this.audioConfig.UseCng;
      }

      set
      {
        this.audioConfig.UseCng = value;
        logger.Trace("CNG enabled '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.PortSipSdkLib.enableCNG(value);
        });
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to enable Voice Activity Detection.
    /// </summary>
    public bool EnableVad
    {
      get
      {
        return this.audioConfig.UseVad;
      }

      set
      {
        this.audioConfig.UseVad = value;
        logger.Trace("VAD enabled '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.PortSipSdkLib.enableVAD(value);
        });
      }
    }

    /// <summary>
    /// Gets or sets the capture volume used on all <see cref="AudioDevice">capture devices.</see>
    /// </summary>
    public byte CaptureVolume
    {
      get
      {
        return this.audioConfig.CaptureVolume;
      }

      set
      {
        this.audioConfig.CaptureVolume = value;
        logger.Trace("CaptureVolume set to '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          // false selects the capture side; RenderVolume passes true for the render side.
          wr.SetDeviceVolume(false, value);
        });
      }
    }

    /// <summary>
    /// Gets or sets the render volume used on all <see cref="AudioDevice">render devices.</see>
    /// </summary>
    public byte RenderVolume
    {
      get
      {
        return this.audioConfig.RenderVolume;
      }

      set
      {
        this.audioConfig.RenderVolume = value;
        logger.Trace("RenderVolume set to '{0}'", value);

        Array.ForEach(this.container.PortSipDictionary.Values.ToArray(), wr =>
        {
          wr.SetDeviceVolume(true, value);
        });
      }
    }

    /// <summary>
    /// Updates to audio devices if they have been selected and nothing was selected.
    /// </summary>
    private void UpdateAudioDevices()
    {
      // make sure audio devices are set
      if (this.audioConfig.SelectedCaptureDevice == null)
      {
        // First() throws InvalidOperationException when no device is listed.
        this.audioConfig.SelectedCaptureDevice = AudioHelper.ListRecordingDevices().First();
      }

      if (this.audioConfig.SelectedRenderDevice == null)
      {
        this.audioConfig.SelectedRenderDevice = AudioHelper.ListSpeakerDevices().First();
      }
    }
  }
}
