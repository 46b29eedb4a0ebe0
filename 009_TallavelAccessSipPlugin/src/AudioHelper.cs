/*
 * Lists playback and recording audio devices through two PortSIP SDK instances: one for regular
 * devices and one for virtual devices, each with its own lock. The static constructor creates and
 * initialises both instances once, before any method runs. A nested object's finaliser
 * uninitialises both when it is collected. Each listing method picks an instance and lock from a
 * flag, reads the device count, fetches each name, skips indices whose lookup fails, and tidies
 * the name before wrapping it in an AudioDevice.
 */
using PortSIP;

using Tallavel.Access.SipPlugin.Entities;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Tallavel.Access.SipPlugin
{
   public static class AudioHelper
   {
      #region Fields

      /// <summary>
      /// Nothing reads this field; it is held only so that its object's finaliser can run and
      /// uninitialise both SDK instances.
      /// </summary>
      private static readonly Destructor finalise;
      private static readonly object portSipSdkLibLock;
      private static readonly PortSIPLib portSipSdkLib;
      private static readonly object virtualPortSipSdkLibLock;
      private static readonly PortSIPLib virtualPortSipSdkLib;

      #endregion

      #region Constructors

      /// <summary>
      /// Callback handlers are created before initialise on each instance. The two initialise calls
      /// differ only in the argument after "DUMMY": 0 for the regular instance and 1 for the
      /// virtual one.
      /// </summary>
      static AudioHelper()
      {
         AudioHelper.finalise = new Destructor();
         AudioHelper.portSipSdkLibLock = new object();
         AudioHelper.portSipSdkLib = new PortSIPLib(65535, 65535, null);
         AudioHelper.virtualPortSipSdkLibLock = new object();
         AudioHelper.virtualPortSipSdkLib = new PortSIPLib(65535, 65535, null);

         portSipSdkLib.createCallbackHandlers();
         portSipSdkLib.initialize(TRANSPORT_TYPE.TRANSPORT_UDP, PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE, string.Empty, 0, "DUMMY", 0, 0);

         virtualPortSipSdkLib.createCallbackHandlers();
         virtualPortSipSdkLib.initialize(TRANSPORT_TYPE.TRANSPORT_UDP, PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE, string.Empty, 0, "DUMMY", 1, 0);
      }

      #endregion

      #region Types

      sealed class Destructor
      {
         ~Destructor()
         {
            AudioHelper.portSipSdkLib.unInitialize();
            AudioHelper.virtualPortSipSdkLib.unInitialize();
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Only the regular instance is queried, and without taking its lock. An SDK exception is
      /// written to the console and rethrown. The result is true only when both counts are above
      /// zero, so a machine with speakers but no microphone returns false.
      /// </summary>
      public static bool CheckForUsableDevices()
      {
         int numberOfRecordingDevices;
         int numberOfPlayoutDevices;

         try
         {
            numberOfRecordingDevices = AudioHelper.portSipSdkLib.getNumOfRecordingDevices();
            numberOfPlayoutDevices = AudioHelper.portSipSdkLib.getNumOfPlayoutDevices();
         }
         catch (Exception e)
         {
            Console.WriteLine(e);
            throw;
         }

         return numberOfPlayoutDevices > 0 && numberOfRecordingDevices > 0;
      }

      public static AudioDevice[] ListSpeakerDevices()
      {
         return AudioHelper.ListSpeakerDevices(false);
      }

      /// <summary>
      /// The overload without a flag passes false. With true, both the virtual instance and its own
      /// lock are used, so listing regular and virtual devices never waits on the same lock.
      /// </summary>
      public static AudioDevice[] ListSpeakerDevices(bool listVirtualDevices)
      {
         PortSIPLib currentPortSipSdkLib = AudioHelper.portSipSdkLib;
         object currentPortSipSdkLibLock = AudioHelper.portSipSdkLibLock;

         if (listVirtualDevices)
         {
            currentPortSipSdkLib = AudioHelper.virtualPortSipSdkLib;
            currentPortSipSdkLibLock = AudioHelper.virtualPortSipSdkLibLock;
         }

         lock (currentPortSipSdkLibLock)
         {
            Collection<AudioDevice> collection = new Collection<AudioDevice>();
            int numberOfPlayoutDevices = currentPortSipSdkLib.getNumOfPlayoutDevices();

            // The loop index becomes the device Id, and failed lookups are skipped, so Ids can
            // have gaps: if index 1 fails out of three, the result holds "0" and "2".
            for (var i = 0; i < numberOfPlayoutDevices; i++)
            {
               // Setting Length to 256 pads the builder with '\0' characters, so it holds as many
               // characters as the 256 passed to the SDK.
               StringBuilder rawName = new StringBuilder { Length = 256 };
               int result = currentPortSipSdkLib.getPlayoutDeviceName(i, rawName, 256);
               if (result == 0)
               {
                  AudioDevice device = new AudioDevice
                  {
                     Direction = DirectionType.Render,
                     Id = i.ToString(),
                     Name = AudioHelper.CleanDeviceName(rawName)
                  };

                  collection.Add(device);
               }
            }

            return collection.ToArray();
         }
      }

      public static AudioDevice[] ListRecordingDevices()
      {
         return AudioHelper.ListRecordingDevices(false);
      }

      /// <summary>
      /// Mirrors ListSpeakerDevices but reads recording devices and marks each one as Capture; Ids
      /// are again the raw loop indices, with gaps where a lookup fails.
      /// </summary>
      public static AudioDevice[] ListRecordingDevices(bool listVirtualDevices)
      {
         PortSIPLib currentPortSipSdkLib = AudioHelper.portSipSdkLib;
         object currentPortSipSdkLibLock = AudioHelper.portSipSdkLibLock;

         if (listVirtualDevices)
         {
            currentPortSipSdkLib = AudioHelper.virtualPortSipSdkLib;
            currentPortSipSdkLibLock = AudioHelper.virtualPortSipSdkLibLock;
         }

         lock (currentPortSipSdkLibLock)
         {
            int numberOfRecordingDevices = currentPortSipSdkLib.getNumOfRecordingDevices();
            Collection<AudioDevice> collection = new Collection<AudioDevice>();

            for (var i = 0; i < numberOfRecordingDevices; i++)
            {
               StringBuilder rawName = new StringBuilder { Length = 256 };
               int result = currentPortSipSdkLib.getRecordingDeviceName(i, rawName, 256);
               if (result == 0)
               {
                  AudioDevice device = new AudioDevice
                  {
                     Direction = DirectionType.Capture,
                     Id = i.ToString(),
                     Name = AudioHelper.CleanDeviceName(rawName)
                  };

                  collection.Add(device);
               }
            }

            return collection.ToArray();
         }
      }

      /// <summary>
      /// Replaces three fixed two-character sequences with ä, ö and ü in turn and leaves every
      /// other character as it is.
      /// </summary>
      private static string CleanDeviceName(StringBuilder rawName)
      {
         string cleanName = rawName.ToString();
         if (cleanName.Contains("Ã¤"))
         {
            cleanName = cleanName.Replace("Ã¤", "ä");
         }

         if (cleanName.Contains("Ã¶"))
         {
            cleanName = cleanName.Replace("Ã¶", "ö");
         }

         if (cleanName.Contains("Ã¼"))
         {
            cleanName = cleanName.Replace("Ã¼", "ü");
         }

         return cleanName;
      }

      #endregion
   }
}
