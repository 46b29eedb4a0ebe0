/*
 * Manages ring tone playback for incoming calls and for previews in the settings, together with
 * the mappings from calls to jingle files. Initialize scans the application folder and the local
 * data folder under audio/ringtones for .wav files, filling a name-to-path table, and refreshes
 * the list of playback devices. InitMappings loads stored mappings into a table of system mappings
 * keyed by type and a table of unique mappings keyed by call number, and adds default system
 * mappings unless exactly three were loaded. ResolveJingle picks a mapping for a call. The play
 * methods check the jingle, the selected render device and the volume before handing the file path
 * to one of two separate playback services. CleanUp empties all tables, so the next Initialize
 * scans again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using Tallavel.Access.DomainLogic.Services.RingToneMappingStorageService;

namespace Tallavel.Access.DomainLogic.Handler.AudioReplayHandler
{
	internal sealed class AudioReplayHandlerImplementation : BaseHandler, IAudioReplayHandler
	{
		public event EventHandler SettingsRingToneJingleReplayFinished;

	    /// <summary>
	    /// Maps a jingle name, the file name without extension, to its full .wav path. Lookups use
	    /// the default case-sensitive string comparison.
	    /// </summary>
	    private readonly Dictionary<string, string> ringToneJingles_ = new Dictionary<string, string>();
		/// <summary>
		/// Holds at most one mapping per system mapping type; duplicates found while loading are
		/// only logged.
		/// </summary>
		private readonly Dictionary<RingToneTypeMapping, RingToneMapping> systemRingToneMappings_ = new Dictionary<RingToneTypeMapping, RingToneMapping>();
		private readonly Dictionary<string, RingToneMapping> uniqueRingToneMappings_ = new Dictionary<string, RingToneMapping>();

		/// <summary>
		/// Call ring tones and settings previews use separate services, so each keeps its own state
		/// and can be stopped without affecting the other.
		/// </summary>
		private readonly IPlaybackService ringTonePlaybackService_;
		private readonly IPlaybackService settingsRingTonePlaybackService_;
		private readonly IRingToneMappingStorageService ringToneMappingStorageService_;
		private readonly AudioDeviceProvider audioDeviceProvider_;

		/// <summary>
		/// Snapshot of the playback devices, taken at construction and refreshed on the first
		/// Initialize. CheckAudioDevice accepts only devices found in this snapshot.
		/// </summary>
		private IReadOnlyCollection<AudioDevice> renderDevices_;

        private bool isDisposed_;
        private bool isInitialized_;
        
		public AudioReplayHandlerImplementation(ILogger logger, Dispatcher dispatcher, SessionData sessionData, SharedData sharedData, AppCommons appCommons, IBusinessLogicServiceFactory businessLogicServiceFactory, AudioDeviceProvider audioDeviceProvider) 
            : base(logger, dispatcher, sessionData, sharedData, appCommons)
		{
			ringTonePlaybackService_ = businessLogicServiceFactory.CreatePlaybackService();
            settingsRingTonePlaybackService_ = businessLogicServiceFactory.CreatePlaybackService();
			ringToneMappingStorageService_ = businessLogicServiceFactory.CreateRingToneMappingStorageService();
			audioDeviceProvider_ = audioDeviceProvider;

			renderDevices_ = audioDeviceProvider.RetrievePlaybackAudioDeviceList();

			ringTonePlaybackService_.AudioPlayerErrorOccurred += RingTonePlaybackService__AudioPlayerErrorOccurred;
			settingsRingTonePlaybackService_.AudioPlayerErrorOccurred += SettingsRingTonePlaybackService_AudioPlayerErrorOccurred;
			settingsRingTonePlaybackService_.PlaybackStopped += SettingsRingTonePlaybackService_PlaybackStopped;
		}

	    public override string DisplayName => nameof(IAudioReplayHandler);

        public IReadOnlyCollection<string> RingToneJingles => ringToneJingles_.Keys;
		/// <summary>
		/// Builds a new list on every read, with system mappings first and unique mappings after
		/// them.
		/// </summary>
		public IReadOnlyCollection<RingToneMapping> RingToneJingleMappings => systemRingToneMappings_.Values.Concat(uniqueRingToneMappings_.Values).ToList();

		public AudioDevice JingleAudioDevice { get; set; }

		public Result PlayRingToneJingle(RingToneMapping mappingToPlay, bool loop)
		{
			if (mappingToPlay is null)
				return Result.Fail("No mapping passed to function.");
			
			var jingleName = mappingToPlay.JingleName;
			if (string.IsNullOrEmpty(jingleName))
				return Result.Fail("The mapping did not contain a jingle name.");

			if (!ringToneJingles_.ContainsKey(jingleName))
				return Result.Fail("The jingle name was contained in the available jingle dictionary.");

			// Fails when no render device is selected, when devices are flagged as unavailable, or
			// when the selected device is not in the device snapshot.
			var checkResult = CheckAudioDevice();
			if (!checkResult)
				return Result.Fail("No audio device for jingle set.");

			// A volume of 0 or less is rejected before the playback service is touched.
			if (SharedData.AudioSettings.RingToneVolume <= 0)
				return Result.Fail("Ringtone jingle volume is '0'.");

			var path = ringToneJingles_[jingleName];
			// Volume and device are copied from the shared audio settings on every call, so a
			// change in the settings takes effect at the next playback.
			ringTonePlaybackService_.Volume = SharedData.AudioSettings.RingToneVolume;
			ringTonePlaybackService_.PlaybackDevice = SharedData.AudioSettings.RenderDevice;

		    Logger.Debug("Starting playback of ring tone [{0}]", jingleName);
            
			return ringTonePlaybackService_.StartPlayback(path, loop);
		}

		public Result StopRingToneJingle()
		{
			// Stopping is requested only while the service is playing; in any other state the call
			// succeeds without touching the service.
			if (ringTonePlaybackService_.State == PlaybackState.Playing)
			{
                Logger.Debug("Stopping playback of ringtone jingle");
				return ringTonePlaybackService_.StopPlayback();
			}

			return Result.Ok();
		}

		public Result PlaySettingsRingToneJingle(string fileToPlay)
		{
			var checkResult = CheckAudioDevice();
			if (!checkResult)
			{
				// The finished event is raised on these early failures too, so a listener waiting
				// for the preview to end is released even though nothing played.
				OnSettingsRingToneJingleReplayFinished();
				return Result.Fail("No audio device for jingle set.");
			}

			if (!ringToneJingles_.ContainsKey(fileToPlay))
			{
				OnSettingsRingToneJingleReplayFinished();
				return Result.Fail("RingTone jingle [" + fileToPlay + "] not found!");
			}

			// A preview that is still playing is stopped first, so only one preview runs at a
			// time.
			if (settingsRingTonePlaybackService_.State == PlaybackState.Playing)
				settingsRingTonePlaybackService_.StopPlayback();

			settingsRingTonePlaybackService_.Volume = SharedData.AudioSettings.RingToneVolume;
			settingsRingTonePlaybackService_.PlaybackDevice = SharedData.AudioSettings.RenderDevice;
			return settingsRingTonePlaybackService_.StartPlayback(ringToneJingles_[fileToPlay], false);
		}

		public Result StopSettingsRingToneJingle()
		{
			return settingsRingTonePlaybackService_.StopPlayback();
		}

		public Result AddOrUpdateUniqueRingToneMapping(RingToneMapping mapping)
		{
			var addOrUpdateResult = ringToneMappingStorageService_.AddOrUpdateMapping(mapping);
			// The store is updated for every mapping. The in-memory table changes only for unique
			// mappings whose Id is not cached yet, and TryAdd keeps any entry already cached under
			// the same call number. For an Id that is already cached, the cached object is left as
			// it is.
			if (addOrUpdateResult.IsSuccess && mapping.TypeMapping == RingToneTypeMapping.Unique)
			{
				if (!uniqueRingToneMappings_.Any(x => x.Value.Id == mapping.Id))
					uniqueRingToneMappings_.TryAdd(mapping.CallNumber, mapping);
			}

			return addOrUpdateResult.IsSuccess ? Result.Ok() : Result.Fail(addOrUpdateResult.Error);
		}

		public Result DeleteUniqueRingToneMapping(RingToneMapping mappingToDelete)
		{
			var deleteResult = ringToneMappingStorageService_.DeleteMapping(mappingToDelete);
			if (deleteResult.IsSuccess)
			{
				// The cache entry is removed by call number, not by Id, and an empty call number
				// leaves the cache untouched. If the store fails, its result is returned and the
				// cache is kept.
				if (!string.IsNullOrEmpty(mappingToDelete.CallNumber) && uniqueRingToneMappings_.ContainsKey(mappingToDelete.CallNumber))
					uniqueRingToneMappings_.Remove(mappingToDelete.CallNumber);
			
				return Result.Ok();
			}

			return deleteResult;
		}
		
		public void InitMappings()
		{
			LoadRingToneMappings();
		}

		public Result<RingToneMapping> ResolveJingle(string callNumber, CallType callType)
        {
			RingToneMapping ringToneMappingResult = null;

			// Unique mappings take precedence, so a number with its own mapping gets that jingle
			// whatever the call type.
			if (!string.IsNullOrEmpty(callNumber) && uniqueRingToneMappings_.ContainsKey(callNumber))
			{
				ringToneMappingResult = uniqueRingToneMappings_[callNumber];
			}
			
			if (ringToneMappingResult is null)
			{
				// Example: call number "12" with no unique mapping and CallType.DoorCall resolves
				// to the Door mapping. Any call type other than a door or storey call falls back
				// to Internal.
				RingToneTypeMapping systemMappingType = RingToneTypeMapping.Internal;
				if (callType == CallType.DoorCall)
				{
					systemMappingType = RingToneTypeMapping.Door;
				}
				else if (callType == CallType.StoreyCall)
				{
					systemMappingType = RingToneTypeMapping.StoreyCall;
				}

				if (systemRingToneMappings_.ContainsKey(systemMappingType))
				{
					ringToneMappingResult = systemRingToneMappings_[systemMappingType];
				}
			}

			// Fails only when neither a unique mapping nor the matching system mapping exists, for
			// example before InitMappings has been called.
			return ringToneMappingResult != null 
        		? Result.Ok(ringToneMappingResult) 
        		: Result.Fail<RingToneMapping>("Unable to resolve the jingle.");
        }

        public override void Initialize()
        {
            base.Initialize();

            // base.Initialize runs on every call, but the folder scan and device refresh happen
            // only once until CleanUp resets isInitialized_.
            if (!isInitialized_)
            {
                ScanForRingToneJingles();
                renderDevices_ = audioDeviceProvider_.RetrievePlaybackAudioDeviceList();
            }

            isInitialized_ = true;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            
            // The mappings are cleared as well, so InitMappings must be called again to reload
            // them after the next Initialize.
            ringToneJingles_.Clear();
            systemRingToneMappings_.Clear();
            uniqueRingToneMappings_.Clear();

            isInitialized_ = false;
        }

	    public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool dispose)
        {
            // After the first call, further Dispose calls do nothing.
            if (isDisposed_)
                return;

            if (dispose)
            {
                // Detaches the handlers attached in the constructor, so the services no longer
                // keep references to this instance through their events.
                if (ringTonePlaybackService_ != null)
                    ringTonePlaybackService_.AudioPlayerErrorOccurred -= RingTonePlaybackService__AudioPlayerErrorOccurred;

                if (settingsRingTonePlaybackService_ != null)
                {
                    settingsRingTonePlaybackService_.AudioPlayerErrorOccurred -= SettingsRingTonePlaybackService_AudioPlayerErrorOccurred;
                    settingsRingTonePlaybackService_.PlaybackStopped -= SettingsRingTonePlaybackService_PlaybackStopped;
                }
            }

            isDisposed_ = true;
        }

        private void ScanForRingToneJingles()
		{
			ringToneJingles_.Clear();

			// The executing folder is scanned first. Because TryAdd keeps the first entry, a file
			// such as "Chime.wav" present in both folders keeps its executing folder path.
			var executingFolderJinglePath = Path.Combine(AppCommons.ExecutingFolder, "audio", "ringtones");
			ScanForAndAddJingles(executingFolderJinglePath);

			var localDataFolderJinglePath = Path.Combine(AppCommons.GetLocalDataFolder(), "audio", "ringtones");
			ScanForAndAddJingles(localDataFolderJinglePath);
		}

		private void LoadRingToneMappings()
		{
			// The store is initialized before every read. Both tables are emptied first, so a
			// reload replaces the earlier state instead of merging with it.
			ringToneMappingStorageService_.Initialize();

			systemRingToneMappings_.Clear();
			uniqueRingToneMappings_.Clear();

			var result = ringToneMappingStorageService_.ReadMappings();
			if (result.IsSuccess)
			{
				foreach (var mapping in result.Value)
				{
					if (mapping.TypeMapping == RingToneTypeMapping.Unique)
					{
						// If several stored mappings share a call number, the first one is used
						// and the rest are only logged. System types are handled the same way
						// below.
						if (!uniqueRingToneMappings_.ContainsKey(mapping.CallNumber))
						{
							uniqueRingToneMappings_.Add(mapping.CallNumber, mapping);
						}
						else
						{
							Logger.Warn("Mapping [{0}] already contained in unique mapping dictionary.", mapping.CallNumber);
						}
					}
					else
					{
                        if (!systemRingToneMappings_.ContainsKey(mapping.TypeMapping))
                        {
                            systemRingToneMappings_.Add(mapping.TypeMapping, mapping);
                        }
                        else
                        {
                            Logger.Warn("Mapping [{0}] already contained in system mapping dictionary.", mapping.TypeMapping);
                        }	
					}
				}
			}

			// AddSystemMapping skips types already present, so only the missing defaults are
			// created and stored. For example, a store holding only a Door mapping gains Internal
			// "Glockenspiel" and StoreyCall "Suitcase 1".
			if (systemRingToneMappings_.Count != 3)
			{
				AddSystemMapping(RingToneTypeMapping.Door, "Suitcase 1");
				AddSystemMapping(RingToneTypeMapping.Internal, "Glockenspiel");
				AddSystemMapping(RingToneTypeMapping.StoreyCall, "Suitcase 1");
			}
		}

		private void AddSystemMapping(RingToneTypeMapping systemMappingType, string ringToneName)
		{
			if (systemRingToneMappings_.ContainsKey(systemMappingType))
				return;

			// The default is kept in memory even if storing it fails, so it still resolves during
			// this session. The session's EntityId is used as its owner.
			var systemMapping = new RingToneMapping(SessionData.EntityId, systemMappingType, ringToneName);
			systemRingToneMappings_.Add(systemMappingType, systemMapping);

			var result = ringToneMappingStorageService_.AddOrUpdateMapping(systemMapping);
			if (result.IsFailure)
				Logger.Error("Unable to add system mapping for door call to local database.");
		}

		private void ScanForAndAddJingles(string pathToScan)
		{
			// Missing folders are skipped without error, so an install with no local ringtone
			// folder still works.
			if (string.IsNullOrEmpty(pathToScan) || !Directory.Exists(pathToScan))
				return;

			// Only .wav files directly in the folder are picked up; subfolders are not searched.
			var filesToScan = Directory.GetFiles(Path.Combine(pathToScan), "*.wav", SearchOption.TopDirectoryOnly);
			foreach (var file in filesToScan)
			{
				var fileName = Path.GetFileNameWithoutExtension(file);
				ringToneJingles_.TryAdd(fileName, file);
			}
		}

		private void OnSettingsRingToneJingleReplayFinished()
		{
			SettingsRingToneJingleReplayFinished?.Invoke(this, EventArgs.Empty);
		}

		private void SettingsRingTonePlaybackService_PlaybackStopped(object sender, EventArgs e)
		{
			// Only a stop reported by the preview service ends a preview.
			if (sender == settingsRingTonePlaybackService_)
				OnSettingsRingToneJingleReplayFinished();
		}

		private void SettingsRingTonePlaybackService_AudioPlayerErrorOccurred(object sender, AudioPlayerErrorOccurredEventArgs e)
		{
			Logger.Warn("Encountered an error while trying to play the requested audio file from the settings menu.");
		}

		private void RingTonePlaybackService__AudioPlayerErrorOccurred(object sender, AudioPlayerErrorOccurredEventArgs e)
		{
			Logger.Warn("Encountered an error while trying to play the requested ring tone.");
		}

		private bool CheckAudioDevice()
		{
			if (   SharedData.AudioSettings.RenderDevice is null 
			    || SharedData.AudioSettings.NoDevicesAvailable)
				return false;

			// Relies on AudioDevice equality to find the selected device in the snapshot.
			return renderDevices_.Contains(SharedData.AudioSettings.RenderDevice);
		}
    }
}
