/*
 * Loads, saves and migrates the settings objects kept in SharedData, one JSON file per settings
 * area. Initialize must run first: it maps each area to a "<area>Settings.cson" path in the local
 * data folder, leaving out Asht in the Asc app and Asc in the Asht app. Until then Load() and
 * Save() do nothing, and the per-area overloads throw KeyNotFoundException. Load() first migrates
 * legacy .json files when the folder holds no .cson file, then reads every mapped file. Reading
 * the audio and telephony areas also checks their devices against the current system and may save
 * those areas again.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Threading;
using ExtensionMethods = Tallavel.Access.DomainLogic.Miscellaneous.ExtensionMethods;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler
{
    /// <summary>
    ///     Handler for the application settings.
    /// </summary>
    sealed internal class SettingsHandlerImplementation
        : BaseHandler, ISettingsHandler
    {
        /// <summary>
        /// Shared by every read and write. Never means null properties are written as explicit
        /// nulls instead of being omitted.
        /// </summary>
        private readonly JsonSerializerOptions serializerOptions_;
        private readonly AudioDeviceProvider audioDeviceProvider_;

        /// <summary>
        /// Filled only by Initialize. Its keys decide which areas Load() and Save() touch, and an
        /// area missing from it makes Load(setting) and Save(setting) throw KeyNotFoundException at
        /// the lookup.
        /// </summary>
        private readonly Dictionary<AvailableSetting, string> settingPathDictionary_ = new Dictionary<AvailableSetting, string>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsHandlerImplementation" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="sessionData">The session data.</param>
        /// <param name="sharedData">The shared data.</param>
        /// <param name="appCommons">The application commons.</param>
        /// <param name="audioDeviceProvider">The audio device provider.</param>
        public SettingsHandlerImplementation(
            ILogger logger,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            AudioDeviceProvider audioDeviceProvider)
            : base(logger, dispatcher, sessionData, sharedData, appCommons)
        {
            audioDeviceProvider_ = audioDeviceProvider;
            serializerOptions_ = new JsonSerializerOptions()
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never
            };
        }

        public override string DisplayName => nameof(ISettingsHandler);

        /// <summary>
        /// These properties only forward to SharedData. Assigning one replaces the instance that
        /// every other SharedData user sees and that Save writes.
        /// </summary>
        public ApplicationSettings ApplicationSettings
        {
            get => SharedData.ApplicationSettings;
            set => SharedData.ApplicationSettings = value;
        }

        public AscSettings AscSettings
        {
            get => SharedData.AscSettings;
            set => SharedData.AscSettings = value;
        }

        public AshtSettings AshtSettings
        {
            get => SharedData.AshtSettings;
            set => SharedData.AshtSettings = value;
        }

        public AudioSettings AudioSettings
        {
            get => SharedData.AudioSettings;
            set => SharedData.AudioSettings = value;
        }

        public TelephonySettings TelephonySettings
        {
            get => SharedData.TelephonySettings;
            set => SharedData.TelephonySettings = value;
        }

        public UserSettings UserSettings
        {
            get => SharedData.UserSettings;
            set => SharedData.UserSettings = value;
        }

        public VideoSettings VideoSettings
        {
            get => SharedData.VideoSettings;
            set => SharedData.VideoSettings = value;
        }

        public void Load()
        {
            Logger.Info("Loading all settings.");

            // Migration runs before loading because it ends by saving .cson files, which the loop
            // below then reads back.
            if (CheckIfUpdateRequired(out var oldSettingsFilePaths))
            {
                UpdateSettingsFiles(oldSettingsFilePaths);
            }

            // A file that is missing or unreadable leaves the object already held in SharedData in
            // place.
            foreach (var key in settingPathDictionary_.Keys)
            {
                Load(key);
            }
        }

        public void Load(AvailableSetting setting)
        {
            Logger.Info("Saving all settings.");
            Logger.Debug("Loading [{0}] settings file", setting);
            // Each case reads the file mapped to its area and replaces the SharedData object only
            // on success. On failure the previous object stays: Asc logs a warning, the
            // Application case logs nothing, and the other areas log an error.
            switch (setting)
            {
                case AvailableSetting.Asc:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<AscSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.AscSettings = result.Value;
                    }
                    else
                    {
                        Logger.Warn(result.Error);
                    }

                    break;
                }
                case AvailableSetting.Asht:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<AshtSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.AshtSettings = result.Value;
                    }
                    else
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                }
                case AvailableSetting.Application:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<ApplicationSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.ApplicationSettings = result.Value;
                    }

                    break;
                }
                case AvailableSetting.Audio:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<AudioSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.AudioSettings = result.Value;
                    }
                    else
                    {
                        Logger.Error(result.Error);
                    }

                    // Runs whether or not the file was read, so devices are checked even when the
                    // earlier object is kept.
                    VerifyAudioSettings();
                    break;
                }
                case AvailableSetting.Telephony:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<TelephonySettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.TelephonySettings = result.Value;
                    }
                    else
                    {
                        Logger.Error(result.Error);
                    }

                    // As with audio, the telephony check runs regardless of the read result.
                    VerifyTelephonySettings();
                    break;
                }
                case AvailableSetting.User:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<UserSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.UserSettings = result.Value;
                    }
                    else
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                }
                case AvailableSetting.Video:
                {
                    var key = settingPathDictionary_[setting];
                    var result = DeserializeSettingsFile<VideoSettings>(key);
                    if (result.IsSuccess)
                    {
                        SharedData.VideoSettings = result.Value;
                    }
                    else
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                }
                default:
                    // An area that Initialize left out of the map, such as Asht in the Asc app,
                    // never gets here; its case throws KeyNotFoundException at the lookup instead.
                    throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
            }
        }

        public void Save()
        {
            // Writes only the areas Initialize mapped. A failed area is logged and the loop goes
            // on with the next one.
            foreach (var key in settingPathDictionary_.Keys)
            {
                Save(key);
            }
        }

        public void Save(AvailableSetting setting)
        {
            Logger.Debug("Saving [{0}] settings file", setting);
            // Each case writes whatever object SharedData holds now and overwrites the file.
            // Failures are logged and not thrown to the caller.
            switch (setting)
            {
                case AvailableSetting.Asc:
                {
                    var settings = SharedData.AscSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.Asht:
                {
                    var settings = SharedData.AshtSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.Application:
                {
                    var settings = SharedData.ApplicationSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.Audio:
                {
                    var settings = SharedData.AudioSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.Telephony:
                {
                    var settings = SharedData.TelephonySettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.User:
                {
                    var settings = SharedData.UserSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                case AvailableSetting.Video:
                {
                    var settings = SharedData.VideoSettings;
                    var key = settingPathDictionary_[setting];
                    var result = SerializeSettingsFile(settings, key);
                    if (result.IsFailure)
                    {
                        Logger.Error(result.Error);
                    }

                    break;
                };
                default:
                    throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // The SIP stack log folder is created if it is missing.
            var sipStackLogFolder = AppCommons.SipStackLogFolder;
            if (!Directory.Exists(sipStackLogFolder))
            {
                _ = Directory.CreateDirectory(sipStackLogFolder);
            }

            var settingsFolder = AppCommons.GetLocalDataFolder();
            // Enum.GetValues returns one entry per name, so names that share a value appear more
            // than once.
            var types = Enum.GetValues(typeof(AvailableSetting));
            foreach (AvailableSetting type in types)
            {
                // The area's other names share its value and come up again here.
                if (settingPathDictionary_.ContainsKey(type))
                {
                    continue;
                }

                // Each app type keeps only its own device-specific area, so the other area's file
                // is never read or written.
                if (AppCommons.AppType == AppType.Asc && type == AvailableSetting.Asht)
                {
                    continue;
                }

                if (AppCommons.AppType == AppType.Asht && type == AvailableSetting.Asc)
                {
                    continue;
                }

                // The file name comes from the enum name; for example, AvailableSetting.Video
                // becomes "VideoSettings.cson" in the local data folder.
                var settingsFilePath = Path.Combine(settingsFolder, $"{type}Settings.cson");
                settingPathDictionary_.Add(type, settingsFilePath);
            }
        }

        /// <summary>
        /// A missing file, invalid JSON or any other read error becomes a failed Result with a
        /// message, so callers choose whether to log and nothing is thrown.
        /// </summary>
        private Result<T> DeserializeSettingsFile<T>(in string settingsFilePath)
        {
            if (!File.Exists(settingsFilePath))
            {
                return Result.Fail<T>($"Given settings [{settingsFilePath}] does not exist.");
            }

            try
            {
                Logger.Trace("Deserializing [{0}]", settingsFilePath);
                var text = File.ReadAllText(settingsFilePath);
                // Deserialize builds a new instance, so constructors run; for ApplicationSettings
                // this means a fresh salt.
                var obj = JsonSerializer.Deserialize<T>(text, serializerOptions_);
                return Result.Ok(obj);
            }
            catch (JsonException e)
            {
                return Result.Fail<T>($"JSON exception: {e}");
            }
            catch (Exception exception)
            {
                return Result.Fail<T>($"Exception: {exception}");
            }
        }

        /// <summary>
        /// Serializes with the shared options and overwrites the target. Any exception from either
        /// step, such as a missing folder, comes back as a failed Result.
        /// </summary>
        private Result SerializeSettingsFile<T>(T settingsFile, in string settingsFilePath)
            where T : class
        {
            try
            {
                var serializedString = JsonSerializer.Serialize(settingsFile, serializerOptions_);
                File.WriteAllText(settingsFilePath, serializedString);
                return Result.Ok();
            }
            catch (JsonException e)
            {
                return Result.Fail($"JSON exception: {e}");
            }
            catch (Exception exception)
            {
                return Result.Fail<T>($"Exception: {exception}");
            }
        }

        private void VerifyTelephonySettings()
        {
            // With telephony devices turned off in the settings, communication devices are
            // disabled for the session and the stored devices are left as they are.
            if (!SharedData.TelephonySettings.EnableTelephonyDevices)
            {
                SessionData.DisableCommunicationDevices = true;
                return;
            }

            var updateSettings = false;
            // Both lists are fetched before the availability check because the fallback branch
            // below also takes their first entries.
            var communicationCaptureDevices = audioDeviceProvider_.RetrieveCommunicationCaptureDeviceList();
            var communicationRenderDevices = audioDeviceProvider_.RetrieveCommunicationRenderDeviceList();

            if (!audioDeviceProvider_.CheckCommunicationDevicesAvailable())
            {
                // When devices are unavailable the first listed devices are assigned, but this is
                // not saved.
                SessionData.DisableCommunicationDevices = true;
                SharedData.TelephonySettings.CaptureDevice = communicationCaptureDevices.First();
                SharedData.TelephonySettings.RenderDevice = communicationRenderDevices.First();
                return;
            }

            SessionData.DisableCommunicationDevices = false;
            // An empty choice is filled with the first device and flagged for saving. A stored
            // device that is no longer listed is replaced for this session only, because that
            // branch leaves updateSettings false. Example: stored capture device null, list [A,
            // B]: capture becomes A, updateSettings becomes true and the telephony file is
            // rewritten at the end.
            if (SharedData.TelephonySettings.CaptureDevice == null)
            {
                SharedData.TelephonySettings.CaptureDevice = communicationCaptureDevices.First();
                updateSettings = true;
            }
            else if (!communicationCaptureDevices.Contains(SharedData.TelephonySettings.CaptureDevice))
            {
                SharedData.TelephonySettings.CaptureDevice = communicationCaptureDevices.First();
            }

            // The render device follows the same rule.
            if (SharedData.TelephonySettings.RenderDevice == null)
            {
                SharedData.TelephonySettings.RenderDevice = communicationRenderDevices.First();
                updateSettings = true;
            }
            else if (!communicationRenderDevices.Contains(SharedData.TelephonySettings.RenderDevice))
            {
                SharedData.TelephonySettings.RenderDevice = communicationRenderDevices.First();
            }

            if (SharedData.TelephonySettings.CaptureDevice != null && SharedData.TelephonySettings.RenderDevice != null)
            {
                // The indexes of the chosen devices are handed to the session.
                SessionData.CommunicationCaptureDeviceIndex = SharedData.TelephonySettings.CaptureDevice.Index;
                Logger.Trace("Communication capture device: {0}", SharedData.TelephonySettings.CaptureDevice.GetDescription());
                SessionData.CommunicationRenderDeviceIndex = SharedData.TelephonySettings.RenderDevice.Index;
                Logger.Trace("Communication render device: {0}", SharedData.TelephonySettings.RenderDevice.GetDescription());
            }
            else
            {
                Logger.Warn("Apparently the first check displayed communication devices, but the application could not set them.");
                SessionData.DisableCommunicationDevices = true;
            }

            // Saves only when an empty device was filled in, so a temporary replacement does not
            // overwrite the stored choice.
            if (updateSettings)
            {
                Save(AvailableSetting.Telephony);
            }
        }

        private void VerifyAudioSettings()
        {
            var updateSettings = false;
            var devices = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();
            // With no playback devices, the flag is set and the stored devices are kept, with
            // nothing saved.
            if (!devices.Any())
            {
                SharedData.AudioSettings.NoDevicesAvailable = true;
                Logger.Warn("Slight problem: no render device for the ring tones and jingles set!");
                return;
            }

            // Same pattern as telephony: an empty device is filled and saved, while an unlisted
            // one is replaced for this session only. The list is not empty here, so FirstOrDefault
            // returns a device and updateSettings becomes true whenever an empty device was
            // filled.
            if (SharedData.AudioSettings.RenderDevice == null)
            {
                SharedData.AudioSettings.RenderDevice = devices.FirstOrDefault();
                if (SharedData.AudioSettings.RenderDevice != null)
                {
                    updateSettings = true;
                }
            }
            else if (!devices.Contains(SharedData.AudioSettings.RenderDevice))
            {
                SharedData.AudioSettings.RenderDevice = devices.FirstOrDefault();
            }

            // Voice mail output follows the same rule on its own, so both outputs can end up on
            // the same first device.
            if (SharedData.AudioSettings.VoiceMailRenderDevice == null)
            {
                SharedData.AudioSettings.VoiceMailRenderDevice = devices.FirstOrDefault();
                if (SharedData.AudioSettings.VoiceMailRenderDevice != null)
                {
                    updateSettings = true;
                }
            }
            else if (!devices.Contains(SharedData.AudioSettings.VoiceMailRenderDevice))
            {
                SharedData.AudioSettings.VoiceMailRenderDevice = devices.FirstOrDefault();
            }

            if (SharedData.AudioSettings.VoiceMailRenderDevice != null)
            {
                Logger.Trace("Voice mail render device: {0}", SharedData.AudioSettings.VoiceMailRenderDevice.GetDescription());
            }
            else
            {
                Logger.Warn("Slight problem: no render device for the voice mail set!");
            }

            if (SharedData.AudioSettings.RenderDevice != null)
            {
                Logger.Trace("Ringtone/jingles render device: {0}", SharedData.AudioSettings.RenderDevice.GetDescription());
            }
            else
            {
                Logger.Warn("Slight problem: no render device for the ring tones and jingles set!");
            }

            if (updateSettings)
            {
                Save(AvailableSetting.Audio);
            }
        }

        /// <summary>
        /// Reports that migration is needed whenever the local data folder has no .cson file,
        /// whether or not legacy files exist. UpdateSettingsFiles then still ends with Save, so a
        /// first start writes a .cson file for every mapped area.
        /// </summary>
        private bool CheckIfUpdateRequired(out string[] oldSettingsFilePaths)
        {
            var settingsFolder = AppCommons.GetLocalDataFolder();
            // Legacy candidates are the top-level .json files whose path contains no underscore.
            oldSettingsFilePaths = Directory.GetFiles(Path.Combine(settingsFolder), "*.json", SearchOption.TopDirectoryOnly)
                .Where(x => !x.Contains("_")).ToArray();
            return Directory.GetFiles(Path.Combine(settingsFolder), "*.cson", SearchOption.TopDirectoryOnly).Any() == false;
        }

        private void UpdateSettingsFiles(IEnumerable<string> oldSettingsFilePaths)
        {
            foreach (var settingsFilePath in oldSettingsFilePaths)
            {
                if (!File.Exists(settingsFilePath))
                {
                    continue;
                }

                // The lowercased file name picks the legacy type; for example,
                // "ApplicationSettings.json" gives "applicationsettings". Names that match no case
                // are skipped.
                var settingsType = Path.GetFileNameWithoutExtension(settingsFilePath).ToLowerInvariant();
                Logger.Info("Updating [{0}] settings.", settingsType);
                switch (settingsType)
                {
                    case "applicationsettings":
                        {
                            var legacyResult = DeserializeSettingsFile<LegacyApplicationSettings>(settingsFilePath);
                            // Here continue leaves the switch and moves to the next file, so a
                            // legacy file that cannot be read is skipped without logging.
                            if (!legacyResult.IsSuccess)
                            {
                                continue;
                            }

                            SharedData.ApplicationSettings.Update(legacyResult.Value);
                            // In the Asht app the legacy application file also updates
                            // AshtSettings.
                            if (AppCommons.AppType == AppType.Asht)
                            {
                                SharedData.AshtSettings.Update(legacyResult.Value);
                            }

                            break;
                        }
                    case "audiosettings":
                        {
                            var legacyResult = DeserializeSettingsFile<LegacyAudioSettings>(settingsFilePath);
                            if (!legacyResult.IsSuccess)
                            {
                                continue;
                            }

                            // Legacy audio settings are matched against the playback devices
                            // present now.
                            var devices = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();
                            SharedData.AudioSettings.Update(legacyResult.Value, devices);
                            break;
                        }
                    case "telephonysettings":
                        {
                            var legacyResult = DeserializeSettingsFile<LegacyTelephonySettings>(settingsFilePath);
                            if (!legacyResult.IsSuccess)
                            {
                                continue;
                            }

                            SharedData.TelephonySettings.Update(legacyResult.Value);
                            break;
                        }
                    case "videosettings":
                        {
                            var legacyResult = DeserializeSettingsFile<LegacyVideoSettings>(settingsFilePath);
                            if (!legacyResult.IsSuccess)
                            {
                                continue;
                            }

                            SharedData.VideoSettings.Update(legacyResult.Value);
                            // In the Asc app the legacy video file also updates AscSettings.
                            if (AppCommons.AppType == AppType.Asc)
                            {
                                SharedData.AscSettings.Update(legacyResult.Value);
                            }

                            break;
                        }
                }
            }

            Logger.Info("Saving all updated settings.");
            // Writes every mapped area, migrated or not, so the .cson files exist and later starts
            // skip migration; the legacy .json files are not deleted.
            Save();
        }
    }
}
