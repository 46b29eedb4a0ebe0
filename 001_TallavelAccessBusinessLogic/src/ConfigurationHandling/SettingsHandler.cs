/*
 * Keeps one in-memory Settings object split into audio, application, telephony, video and user
 * sections, and stores each section as its own indented JSON file in the application's local data
 * folder. The constructor maps every AvailableSetting value to a file path, and Load and Save look
 * up that map. Load replaces a section only when its file exists and parses to a non-null object;
 * if the file is missing, audio and telephony device choices are seeded from SystemDataProvider
 * instead. One static lock serializes all reads and writes across instances, and DisplaySystemData
 * separately logs a hardware and software summary gathered through WMI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    internal class SettingsHandler : ISettingsHandler
    {
        /// <summary>
        /// Indexed by the power of 1024 that SizeSuffix computes, so index 0 covers values below
        /// 1024 and each later entry is 1024 times larger.
        /// </summary>
        private static readonly string[] sizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
        /// <summary>
        /// Static, so every SettingsHandler instance shares it; Load and Save hold it for the whole
        /// read or write, so one file is never read and written at the same time from two threads.
        /// </summary>
        private static readonly object bolt = new object();
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly AppCommons commons;
        /// <summary>
        /// Starts with the section defaults, which stay in use for any section whose file is
        /// missing or cannot be parsed.
        /// </summary>
        private readonly Settings settings = new Settings();

        /// <summary>
        /// Holds one path per AvailableSetting value, filled once by the constructor; if the data
        /// folder name is empty it stays empty, and the indexer in Load and Save then throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AvailableSetting, string> settingsPathDictionary = new Dictionary<AvailableSetting, string>();
        private readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            NullValueHandling = NullValueHandling.Include,
            DefaultValueHandling = DefaultValueHandling.Include,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            Formatting = Formatting.Indented,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Only builds the path map; no file is read here, so callers must call LoadAll or Load
        /// before the sections hold stored values.
        /// </summary>
        public SettingsHandler(AppCommons appCommons)
        {
            commons = appCommons;
            FillSettingsPathDictionary();
        }

        /// <summary>
        /// These return the section object current at the time of the call; Load swaps in a new
        /// object, so a reference fetched earlier keeps the old values.
        /// </summary>
        public AudioSettings AudioSettings => settings.Audio;

        public ApplicationSettings ApplicationSettings => settings.Application;

        public TelephonySettings TelephonySettings => settings.Telephony;

        public VideoSettings VideoSettings => settings.Video;

        public UserSettings UserSettings => settings.User;

        public int SizeWidth { get; set; }


        /// <summary>
        /// Walks the enum in numeric order and loads each section independently, so one missing or
        /// unreadable file does not stop the others.
        /// </summary>
        public void LoadAll()
        {
            foreach (AvailableSetting availableSetting in Enum.GetValues(typeof(AvailableSetting)))
            {
                Load(availableSetting);
            }
        }

        /// <summary>
        /// Writes every section, including ones never loaded, so defaults are written out for any
        /// section that had no file.
        /// </summary>
        public void SaveAll()
        {
            foreach (AvailableSetting availableSetting in Enum.GetValues(typeof(AvailableSetting)))
            {
                Save(availableSetting);
            }
        }

        public void Load(AvailableSetting settingToLoad)
        {
            // Looked up before taking the lock; the map is only written in the constructor.
            var file = settingsPathDictionary[settingToLoad];

            lock (bolt)
            {
                string content;

                if (System.IO.File.Exists(file))
                {
                    System.IO.FileStream stream = null;
                    try
                    {
                        stream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            // The reader now owns the stream and disposes it; clearing the local
                            // leaves the finally block to dispose the stream only when the
                            // StreamReader constructor itself failed.
                            stream = null;
                            content = reader.ReadToEnd();
                        }
                    }
                    finally
                    {
                        stream?.Dispose();
                    }
                }
                else
                {
                    // With no file, only telephony and audio get device defaults; the other
                    // sections keep their constructor defaults, and nothing is written back here.
                    if (settingToLoad == AvailableSetting.Telephony)
                    {
                        InitTelephonyDevices();
                    }
                    else if (settingToLoad == AvailableSetting.Audio)
                    {
                        InitAudioDevices();
                    }

                    return;
                }
                
                switch (settingToLoad)
                {
                    case AvailableSetting.Audio:
                        try
                        {
                            // Only JsonReaderException (malformed JSON) is caught; other
                            // exceptions, such as a type mismatch, reach the caller. A null
                            // result, for example from a file containing just null, keeps the
                            // current section.
                            var audioSettings = JsonConvert.DeserializeObject<AudioSettings>(content, jsonSettings);
                            if (audioSettings != null) settings.Audio = audioSettings;
                        }
                        catch (JsonReaderException ex)
                        {
                            logger.Warn(ex, "Unable to load AudioSettings from '{0}', working with default settings.", file);
                        }
                        break;
                    case AvailableSetting.Application:
                        try
                        {
                            var appSettings = JsonConvert.DeserializeObject<ApplicationSettings>(content, jsonSettings);
                            if (appSettings != null) settings.Application = appSettings;
                            // Runs even when the parsed object was null, so EnableFavorites is
                            // copied from whatever Application section is current; it is not
                            // copied when the file is missing.
                            commons.EnableFavorites = settings.Application.EnableFavorites;
                        }
                        catch (JsonReaderException ex)
                        {
                            logger.Warn(ex, "Unable to load AvailableSettings from '{0}', working with default settings.", file);
                        }
                        break;
                    case AvailableSetting.Telephony:
                        try
                        {
                            var telephonySettings = JsonConvert.DeserializeObject<TelephonySettings>(content, jsonSettings);
                            if (telephonySettings != null) settings.Telephony = telephonySettings;
                        }
                        catch (JsonReaderException ex)
                        {
                            logger.Warn(ex, "Unable to load TelephonySettings from '{0}', working with default settings.", file);
                        }
                        break;
                    case AvailableSetting.Video:
                        try
                        {
                            var videoSettings = JsonConvert.DeserializeObject<VideoSettings>(content, jsonSettings);
                            if (videoSettings != null) settings.Video = videoSettings;
                        }
                        catch (JsonReaderException ex)
                        {
                            logger.Warn(ex, "Unable to load VideoSettings from '{0}', working with default settings.", file);
                        }
                        break;
                    case AvailableSetting.User:
                        try
                        {
                            var userSettings = JsonConvert.DeserializeObject<UserSettings>(content, jsonSettings);
                            if (userSettings != null) settings.User = userSettings;
                        }
                        catch (JsonReaderException ex)
                        {
                            logger.Warn(ex, "Unable to load UserSettings from '{0}', working with default settings.", file);
                        }
                        break;
                    default:
                        // Reached only for a value that has a path entry but no case here.
                        throw new ArgumentOutOfRangeException(nameof(settingToLoad), settingToLoad, null);
                }
            }
        }

        public void Save(AvailableSetting settingToSave)
        {
            // Stays empty if serialization fails, which the check after the switch uses to skip
            // writing.
            var data = string.Empty;
            lock (bolt)
            {
                switch (settingToSave)
                {
                    case AvailableSetting.Audio:
                        try
                        {
                            data = JsonConvert.SerializeObject(settings.Audio, jsonSettings);
                        }
                        catch (JsonWriterException ex)
                        {
                            logger.Warn(ex, "Unable to save serialize AudioSettings.");
                        }
                        break;
                    case AvailableSetting.Application:
                        try
                        {
                            data = JsonConvert.SerializeObject(settings.Application, jsonSettings);
                        }
                        catch (JsonWriterException ex)
                        {
                            logger.Warn(ex, "Unable to save serialize ApplicationSettings.");
                        }
                        break;
                    case AvailableSetting.Telephony:
                        try
                        {
                            data = JsonConvert.SerializeObject(settings.Telephony, jsonSettings);
                        }
                        catch (JsonWriterException ex)
                        {
                            logger.Warn(ex, "Unable to save serialize AudioSettings.");
                        }
                        break;
                    case AvailableSetting.Video:
                        try
                        {
                            data = JsonConvert.SerializeObject(settings.Video, jsonSettings);
                        }
                        catch (JsonWriterException ex)
                        {
                            logger.Warn(ex, "Unable to save serialize AudioSettings.");
                        }
                        break;
                    case AvailableSetting.User:
                        try
                        {
                            data = JsonConvert.SerializeObject(settings.User, jsonSettings);
                        }
                        catch (JsonWriterException ex)
                        {
                            logger.Warn(ex, "Unable to save serialize UserSettings.");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(settingToSave), settingToSave, null);
                }

                // Returning here matters because FileMode.Create below would truncate the existing
                // file and leave it empty after a failed serialization.
                if (string.IsNullOrEmpty(data)) return;
                
                var file = settingsPathDictionary[settingToSave];
                
                System.IO.FileStream stream = null;
                try
                {
                    // Create overwrites an existing file from the start or creates a new one, so
                    // the file holds only the latest section.
                    stream = System.IO.File.Open(file, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    using (var writer = new System.IO.StreamWriter(stream))
                    {
                        // Same ownership hand-off as in Load: the writer disposes the stream, and
                        // the finally block only covers a failure in the StreamWriter constructor.
                        stream = null;
                        logger.Debug("Saving setting '{0}' into '{1}'", settingToSave, file);
                        // WriteLine adds a trailing newline after the JSON; the parser ignores it
                        // on the next Load.
                        writer.WriteLine(data);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    logger.Warn("Unable to write to file, it is read-only.");
                }
                finally
                {
                    stream?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true with the saved device if the device list still contains it; otherwise
        /// returns false and offers the first available device. For example, with a saved device
        /// that is not in the list and devices [A, B], the result is A and false; with no devices
        /// it is null and false.
        /// </summary>
        public bool GetTelephonyDevice(bool getCaptureDevice, out TelephonyDevice telephonyDevice)
        {
            // Each property read queries the config service afresh, so the list is taken once as
            // an array and used for both the Contains and First calls.
            var availableList = getCaptureDevice
                ? SystemDataProvider.CaptureTelephonyDevices.ToArray()
                : SystemDataProvider.RenderTelephonyDevices.ToArray();

            var savedDevice = getCaptureDevice
                ? TelephonySettings.CaptureDevice
                : TelephonySettings.RenderDevice;

            if (availableList.Contains(savedDevice))
            {
                telephonyDevice = savedDevice;
                return true;
            }

            telephonyDevice = availableList.Any() ? availableList.First() : null;
            return false;
        }

        /// <summary>
        /// Only logs; each WMI query runs through its own searcher, which is disposed after its
        /// rows are written.
        /// </summary>
        public void DisplaySystemData()
        {
            logger.Info("Information :: Hardware ::");
            logger.Info("CPU    :: ");

            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    logger.Info("          Name           :: {0}", queryObj["Name"]);
                    logger.Info("          MaxSpeed       :: {0}", queryObj["MaxClockSpeed"]);
                    logger.Info("          CurrentSpeed   :: {0}", queryObj["CurrentClockSpeed"]);
                }
            }

            logger.Info("GPU    :: ");
            using (var searcher = new ManagementObjectSearcher("select * from Win32_VideoController"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    logger.Info("          Name           :: {0}", queryObj["Name"]);
                    // AdapterRAM is converted through double to long for SizeSuffix; a null value
                    // converts to 0 and logs "0.0 bytes".
                    logger.Info("          RAM            :: {0}", SizeSuffix((long)Convert.ToDouble(queryObj["AdapterRAM"])));
                    logger.Info("          Driver Version :: {0}", queryObj["DriverVersion"]);
                }
            }

            logger.Info("Display:: ");
            // Used only to read TotalPhysicalMemory for the RAM line.
            var computer = new Microsoft.VisualBasic.Devices.Computer();
            // WPF reports these in device-independent units, so on a scaled display they differ
            // from the pixel resolution.
            logger.Info("          Size           :: {0}x{1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

            logger.Info("RAM    :: ");
            logger.Info("          Installed RAM  :: {0}", SizeSuffix((long)Convert.ToDouble(computer.Info.TotalPhysicalMemory)));

            logger.Info("NIC    :: ");
            using (var searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    logger.Info("          Name           :: {0}", mo["Description"]);
                    // WMI returns the addresses as a string array holding every address bound to
                    // the adapter, IPv4 and IPv6 alike.
                    foreach (var ipAddress in (string[])(mo["IPAddress"]))
                    {
                        logger.Info("          IP             :: {0}", ipAddress);
                    }

                }
            }

            logger.Info("Audio  :: ");
            using (var searcher = new ManagementObjectSearcher("select * from Win32_SoundDevice"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    logger.Info("          Name           :: {0}", queryObj["ProductName"]);
                }
            }

            logger.Info(string.Empty);
            logger.Info("Information :: Software ::");

            using (var searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    logger.Info("          Name           :: {0}", queryObj["Caption"]);
                    logger.Info("          Version        :: {0}", queryObj["Version"]);
                }
            }

            logger.Info("          .NET version   :: {0}", Environment.Version);
            logger.Info("          NetBios name   :: {0}", Environment.MachineName);

            // Reads the file version of the entry executable, not of this library.
            var info = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            logger.Info("          App version    :: {0}", info.FileVersion);
        }

        /// <summary>
        /// Picks the unit from the base-1024 logarithm. For example, 1536 gives a logarithm of
        /// about 1.06, so mag is 1, the value becomes 1536/1024 = 1.5, and the result is "1.5 KB";
        /// separators follow the current culture.
        /// </summary>
        private static string SizeSuffix(Int64 value)
        {
            // Negative values are formatted as their absolute value with a leading minus sign.
            if (value < 0) { return "-" + SizeSuffix(-value); }
            // Handled separately because Math.Log of 0 is negative infinity, which gives no usable
            // index.
            if (value == 0) { return "0.0 bytes"; }

            int mag = (int)Math.Log(value, 1024);
            // Shifting 1 left by mag*10 bits gives 1024 to the power mag, and the decimal division
            // keeps the fraction for the one-decimal format.
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            return string.Format(CultureInfo.CurrentCulture, "{0:n1} {1}", adjustedSize, sizeSuffixes[mag]);
        }

        /// <summary>
        /// Each file is named after the enum member, for example Audio maps to AudioSettings.json,
        /// inside the folder Globals gives for the application type; the folder is created if it is
        /// missing.
        /// </summary>
        private void FillSettingsPathDictionary()
        {
            var folder = Globals.GetLocalDataFolder(commons.ApplicationType);

            if (string.IsNullOrEmpty(folder))
            {
                logger.Warn("Folder for settings is empty!");
                return;
            }

            if (!System.IO.Directory.Exists(folder))
            {
                logger.Warn("Folder for settings does not exist, creating it!");
                System.IO.Directory.CreateDirectory(folder);
            }

            // Dictionary.Add throws on duplicate keys, so the map is cleared before it is
            // refilled.
            settingsPathDictionary.Clear();

            foreach (AvailableSetting availableSetting in Enum.GetValues(typeof(AvailableSetting)))
            {
                var settingFile = System.IO.Path.Combine(folder, $"{availableSetting}Settings.json");
                settingsPathDictionary.Add(availableSetting, settingFile);
            }
        }

        /// <summary>
        /// Used only when AudioSettings.json is missing. The first active render endpoint becomes
        /// both the normal and the voice-box output; with no output device, jingles and ringtone
        /// are turned off instead.
        /// </summary>
        private void InitAudioDevices()
        {
            if (SystemDataProvider.RenderAudioDevices.Any())
            {
                settings.Audio.RenderDevice = SystemDataProvider.RenderAudioDevices.First();
                settings.Audio.VoiceBoxRenderDevice = SystemDataProvider.RenderAudioDevices.First();
            }
            else
            {
                settings.Audio.EnableJingles = false;
                settings.Audio.EnableRingtone = false;
            }
        }

        /// <summary>
        /// Used only when TelephonySettings.json is missing. Picks the first capture and render
        /// devices offered by the config service and turns telephony devices off when either kind
        /// is missing.
        /// </summary>
        private void InitTelephonyDevices()
        {
            if (SystemDataProvider.CaptureTelephonyDevices.Any())
            {
                settings.Telephony.CaptureDevice = SystemDataProvider.CaptureTelephonyDevices.First();
            }
            else
            {
                logger.Warn("No valid capture audio device found using virtual devices.");
                settings.Telephony.EnableTelephonyDevices = false;
            }

            // The render branch also requires EnableTelephonyDevices, so once a missing capture
            // device has turned it off, no render device is chosen and the render warning is
            // logged even if render devices exist.
            if (settings.Telephony.EnableTelephonyDevices && SystemDataProvider.RenderTelephonyDevices.Any())
            {
                settings.Telephony.RenderDevice = SystemDataProvider.RenderTelephonyDevices.First();
            }
            else
            {
                logger.Warn("No valid render audio device found using virtual devices.");
                settings.Telephony.EnableTelephonyDevices = false;
            }
        }
    }
}
