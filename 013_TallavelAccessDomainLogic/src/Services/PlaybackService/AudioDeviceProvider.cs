/*
 * Lists audio devices from two sources: DirectSound output devices and active capture endpoints
 * via NAudio, and speaker and recording devices from the injected SIP device provider. The static
 * methods number the devices they keep from 0 in enumeration order and skip any device without a
 * usable GUID; the instance List methods simply forward to them. The communication lists fall back
 * to a single placeholder device with an empty GUID and index -1 whenever the SIP provider reports
 * no usable devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Tallavel.SIP.Client.Services.Configuration;
using Tallavel.Basics.Extensions;

namespace Tallavel.Access.DomainLogic.Services.PlaybackService
{
  public sealed class AudioDeviceProvider
  {
    private readonly SipAudioDeviceProvider sipAudioDeviceProvider_;
    public AudioDeviceProvider(SipAudioDeviceProvider sipAudioDeviceProvider)
    {
      sipAudioDeviceProvider_ = sipAudioDeviceProvider;
    }

    public static IReadOnlyCollection<AudioDevice> RetrievePlaybackAudioDevices()
    {
      var audioDevices = new List<AudioDevice>();
      var index = 0;

      var deviceCount = DirectSoundOut.Devices.Count();
      var defaultGuid = Guid.Empty;
      // If the default endpoint cannot be read, the COMException is swallowed and defaultGuid
      // stays empty, so the list is still built but no device is flagged as default.
      try
      {
        // The endpoint's DirectSound device GUID is its own property, not part of its ID.
        var properties = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).Properties;
        if (properties.Contains(PropertyKeys.PKEY_AudioEndpoint_GUID))
          Guid.TryParse(properties[PropertyKeys.PKEY_AudioEndpoint_GUID].Value as string, out defaultGuid);
      }
      catch (System.Runtime.InteropServices.COMException)
      {
      }
      for (var n = 0; n < deviceCount; n++)
      {
        var caps = DirectSoundOut.Devices.ElementAt(n);
        // Entries with an empty GUID are skipped and do not consume an index, so Index counts only
        // the devices that are kept.
        if (Equals(caps.Guid, Guid.Empty))
          continue;

        var audioDevice = new AudioDevice(caps.Guid, caps.Description, AudioDeviceType.Playback)
        {
          Index = index++,
          IsDefault = caps.Guid == defaultGuid
        };

        audioDevices.Add(audioDevice);
      }
      
      return audioDevices;
    }

    public static IReadOnlyCollection<AudioDevice> RetrieveRecordingAudioDevices()
    {
      var audioDevices = new List<AudioDevice>();
      var enumerator = new MMDeviceEnumerator();
      var index = 0;
      // Only endpoints in the Active state are listed; disabled or unplugged capture devices are
      // left out.
      var endpoints = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
      for (var n = 0; n < endpoints.Count; n++)
      {
        try
        {
          var device = endpoints[n];
          // TryGenerateGuid pulls the first GUID-shaped segment out of the endpoint ID; endpoints
          // without one are skipped.
          if (!TryGenerateGuid(device.ID, out var guid) || Equals(guid, Guid.Empty))
            continue;

          var audioDevice = new AudioDevice(guid, device.FriendlyName, AudioDeviceType.Recording)
          {
            Index = index++,
            IsDefault = n == 0,
          };
          audioDevices.Add(audioDevice);
        }
        catch (ArgumentException)
        {
        }
        catch (IndexOutOfRangeException)
        {
        }
      }
      
      return audioDevices;
    }

    public bool CheckCommunicationDevicesAvailable()
    {
      return sipAudioDeviceProvider_.CheckForUsableDevices();
    }

    public IReadOnlyCollection<AudioDevice> RetrieveCommunicationRenderDeviceList()
    {
      if (CheckCommunicationDevicesAvailable())
        return sipAudioDeviceProvider_.ListSpeakerDevices()
          .Select(speakerDevice => new AudioDevice(Guid.NewGuid(), speakerDevice.Name, AudioDeviceType.Playback)
          {
            Index = speakerDevice.Id,
            DeviceSource = DeviceSource.SipStack
          })
          .ToList();

      // Placeholder returned when the SIP provider reports no usable devices: an empty GUID with
      // index -1.
      return new List<AudioDevice>()
      {
        new AudioDevice(Guid.Empty, "PortSIP (Simulated render device)", AudioDeviceType.Playback)
        {
          Index = -1,
          DeviceSource = DeviceSource.SipStack
        }
      };
    }

    public IReadOnlyCollection<AudioDevice> RetrieveCommunicationCaptureDeviceList()
    {
      if (CheckCommunicationDevicesAvailable())
        return sipAudioDeviceProvider_.ListRecordingDevices()
          .Select(captureDevice => new AudioDevice(Guid.NewGuid(), captureDevice.Name, AudioDeviceType.Recording)
          {
            Index = captureDevice.Id,
            DeviceSource = DeviceSource.SipStack
          })
          .ToList();

      return new List<AudioDevice>()
      {
        new AudioDevice(Guid.Empty, "PortSIP (Simulated capture device)", AudioDeviceType.Recording)
        {
          Index = -1,
          DeviceSource = DeviceSource.SipStack
        }
      };
    }

    public IReadOnlyCollection<AudioDevice> RetrievePlaybackAudioDeviceList()
    {
      return RetrievePlaybackAudioDevices();
    }

    public IReadOnlyCollection<AudioDevice> RetrieveRecordingAudioDeviceList()
    {
      return RetrieveRecordingAudioDevices();
    }

    /// <summary>
    /// A dot-free ID must parse as a GUID in full. Otherwise, for an ID such as "a.b.{GUID}", the
    /// three dot-separated parts are tried in order and the first that parses wins. Null, empty or
    /// unparseable IDs return false with guid left empty.
    /// </summary>
    private static bool TryGenerateGuid(string mmDeviceId, out Guid guid)
    {
      guid = Guid.Empty;
      if (string.IsNullOrEmpty(mmDeviceId))
        return false;

      if (!mmDeviceId.Contains("."))
        return Guid.TryParse(mmDeviceId, out guid);

      var parts = mmDeviceId.Split('.');
      foreach (var part in parts)
      {
        if (!Guid.TryParse(part, out var g))
          continue;

        guid = g;
        return true;
      }

      return false;
    }
  }
}
