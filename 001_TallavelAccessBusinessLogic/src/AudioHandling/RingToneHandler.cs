/*
 * Plays WAV ring tones for calls and keeps the mappings that tie a tone to a call kind or a caller
 * number. LoadRingTones builds a table of tone names and paths from the install folder and the
 * local data folder. LoadMappings fills the mapping list from the repository, and the add, save
 * and remove methods change the list and the repository together. PlayRingTone(CallViewModel)
 * picks a mapping, resolves its KeyName through the table and opens the path on the injected
 * AudioPlayer. The player's stop event clears the playing state. Tones must be loaded before
 * anything can play.
 */
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Also IDisposable, although IRingtoneHandler is not; disposing stops and disposes the
    /// injected AudioPlayer.
    /// </summary>
    internal class RingtoneHandler : IRingtoneHandler, IDisposable
    {
        public RingtoneHandler(IBusinessHandlerFactory businessHandlerFactory, IRingtoneRepositoryService ringToneRepository, AudioPlayer audioPlayer, AppCommons appCommons)
        {
            // Fetched once, but PlayRingTone reads EnableRingtone, RenderDevice and RingtoneVolume
            // from it on every call instead of caching them.
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.audioPlayer = audioPlayer;
            this.ringToneRepository = ringToneRepository;
            commons = appCommons;
            // Stays subscribed for the handler's lifetime; each stop the player reports resets
            // IsPlaying and playingCallKey and raises RingTonePlaybackFinished.
            audioPlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
        }

        public event EventHandler RingTonePlaybackFinished;

        /// <summary>
        /// Returns a new array on each read, so a caller can keep it while LoadRingTones clears the
        /// table.
        /// </summary>
        public IReadOnlyCollection<string> AvailableRingTones => ringToneDictionary.Keys.ToArray();

        /// <summary>
        /// Both views are copied on each read, and together they hold every mapping in the list
        /// exactly once.
        /// </summary>
        public IReadOnlyCollection<RingtoneMappingViewModel> SystemMappings =>
            ringToneMappings.Where(x => x.Mapping != Mapping.Unique).ToArray();

        public IReadOnlyCollection<RingtoneMappingViewModel> UniqueMappings =>
            ringToneMappings.Where(x => x.Mapping == Mapping.Unique).ToArray();

        public bool IsPlaying { get; set; }

        public void LoadRingTones()
        {
            logger.Info("Loading ring tones");
            // Cleared first so deleted files drop out. The install folder is scanned before the
            // local data folder, and the scan keeps the first path for each name, so an install
            // tone wins over a local file with the same name.
            ringToneDictionary.Clear();

            ScanInstallFolderForRingTones();
            ScanSettingsFolderForRingTones();
        }

        public void LoadMappings()
        {
            logger.Info("Loading ring tone mappings");
            var mappings = ringToneRepository.GetRingtoneMappings();

            logger.Trace("'{0}' ring tone mappings loaded.", mappings.Count);
            ringToneMappings.Clear();

            // Concierge, External and Favorite mappings are dropped here. After a load, the
            // External and Favorite steps of PlayRingTone therefore find only number matches or
            // mappings added since the load.
            var filteredMappings = mappings.Where(x => !systemMappingExceptions.Contains(x.Mapping));
            ringToneMappings.AddRange(filteredMappings);
        }

        public void SaveMappings(List<RingtoneMappingViewModel> mappingList)
        {
            // Replaces the whole list without the type filter that LoadMappings applies; the
            // elements are copied, so later changes to mappingList do not reach the handler.
            ringToneMappings.Clear();
            ringToneMappings.AddRange(mappingList);
            ringToneRepository.SaveRingtoneMappings(mappingList);
        }

        public void SaveMapping(RingtoneMappingViewModel mapping)
        {
            // SaveMapping and AddMapping call each other only when Contains gives the other
            // answer, so the recursion stops after one hop: an unknown mapping is added, and a
            // known one is updated in the repository.
            if (!ringToneMappings.Contains(mapping))
            {
                AddMapping(mapping);
            }
            else
            {
                ringToneRepository.UpdateMapping(mapping);
            }
        }

        public void AddMapping(RingtoneMappingViewModel mapping)
        {
            if (ringToneMappings.Contains(mapping))
            {
                SaveMapping(mapping);
            }
            else
            {
                ringToneMappings.Add(mapping);
                ringToneRepository.AddMapping(mapping);
            }
        }

        public void RemoveMapping(RingtoneMappingViewModel mapping)
        {
            // An unknown mapping is ignored, so the repository is never asked to remove something
            // the list does not hold.
            if (!ringToneMappings.Contains(mapping))
            {
                return;
            }

            logger.Debug("Removing ringtone mapping with id '{0}'", mapping.Id);
            ringToneMappings.Remove(mapping);
            ringToneRepository.RemoveMapping(mapping);
        }

        public void Reset()
        {
            // Mappings are only cleared, not reloaded; until LoadMappings runs, fallback lookups
            // play the first tone file.
            ringToneMappings.Clear();
            LoadRingTones();
        }

        public void PlayRingTone(CallViewModel callViewModel)
        {
            // Checked before any lookup, so with ring tones off nothing is stopped and any tone
            // that is already playing keeps playing.
            if (!settingsHandler.AudioSettings.EnableRingtone)
            {
                logger.Debug("Ring tones disabled, not playing anything.");
                return;
            }

            RingtoneMappingViewModel mappingToPlay = null;

            // Lookup order: External for an unknown caller or an external call, then Favorite for
            // a favorite contact, then a fallback by call kind. Each step first tries a mapping
            // with the caller's number, so a number mapping wins at the first step that runs.
            if (callViewModel.Contact == null || callViewModel.CallType == AccessCallType.ExternalCall) {
                mappingToPlay = GetRingToneMapping(callViewModel.CallNumber, Mapping.External);
            }

            if (mappingToPlay == null && callViewModel.Contact != null && callViewModel.Contact.IsFavorite)
            {
                mappingToPlay = GetRingToneMapping(callViewModel.CallNumber, Mapping.Favorite);
            }

            if (mappingToPlay == null) {
                var fallbackMapping = Mapping.Internal;

                // Example: a DoorCall from a contact who is not a favorite skips both earlier
                // steps, tries a mapping for the number, then the first Door mapping. Concierge is
                // chosen by call type or by contact type.
                if (callViewModel.CallType == AccessCallType.DoorCall) {
                    fallbackMapping = Mapping.Door;
                } else if (callViewModel.CallType == AccessCallType.ConciergeCall || (callViewModel.Contact != null && callViewModel.Contact.ContactType == ContactType.Concierge)) {
                    fallbackMapping = Mapping.Concierge;
                } else if(callViewModel.CallType == AccessCallType.StoreyCall) {
                    fallbackMapping = Mapping.StoreyCall;
                }

                mappingToPlay = GetRingToneMapping(callViewModel.CallNumber, fallbackMapping);
            }

            if (mappingToPlay == null)
            {
                return;
            }

            // Set before playing so that StopRingTone can match this call's id; the string
            // overload leaves it unchanged.
            playingCallKey = callViewModel.CallId;
            PlayRingTone(mappingToPlay);
        }

        public bool PlayRingTone(string key)
        {
            // Mapping keeps its default, Concierge, so Open gets true as its third argument.
            // Unlike the call overload, this path ignores EnableRingtone.
            var mapping = new RingtoneMappingViewModel
            {
                KeyName = key
            };

            return PlayRingTone(mapping);
        }

        public void StopRingTone(string callId = "")
        {
            // An empty id stops whatever is playing. A non-empty id stops the tone only when it
            // matches playingCallKey, ignoring case, so ending one call does not silence another
            // call's tone.
            if (!string.IsNullOrEmpty(callId) && !callId.Equals(playingCallKey, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (audioPlayer.PlaybackState == CSCore.SoundOut.PlaybackState.Playing)
            {
                audioPlayer.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            audioPlayer.Stop();
            audioPlayer.Dispose();
        }

        protected virtual void OnRingTonePlaybackFinished()
        {
            RingTonePlaybackFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Priority is a mapping whose Number equals the caller number (any type, ignoring case),
        /// then the first mapping of the requested type. External and Favorite lookups then return
        /// null; other lookups with no mappings return the first loaded file as Internal, otherwise
        /// the first mapping. Keys.First() throws
        /// InvalidOperationException when no files were loaded.
        /// </summary>
        private RingtoneMappingViewModel GetRingToneMapping(string number, Mapping mapping)
        {
            if (!string.IsNullOrEmpty(number))
            {
                var numberMapping = ringToneMappings.FirstOrDefault(rm =>
                    rm.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase));

                if (numberMapping != null)
                {
                    return numberMapping;
                }
            }


            var typeMapping = ringToneMappings.FirstOrDefault(rm => rm.Mapping.Equals(mapping));
            if (typeMapping != null)
            {
                return typeMapping;
            }

            // Returning null here lets PlayRingTone move on to its next step; the other types end
            // in a fallback instead.
            if (mapping == Mapping.External || mapping == Mapping.Favorite)
            {
                return null;
            }

            if (!ringToneMappings.Any())
            {
                return new RingtoneMappingViewModel
                {
                    KeyName = ringToneDictionary.Keys.First(),
                    Mapping = Mapping.Internal
                };
            }

            return ringToneMappings.First();
        }

        private void AudioPlayer_PlaybackStopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            IsPlaying = false;
            playingCallKey = string.Empty;
            OnRingTonePlaybackFinished();
        }

        private void ScanInstallFolderForRingTones()
        {
            var installFolder = Path.Combine(commons.ExecutingFolder, "ringtones");
            ScanFolderForRingTones(installFolder);
        }

        private void ScanSettingsFolderForRingTones()
        {
            // The same subfolder name under the local data folder of the running application type;
            // it is scanned second, so it only adds names the install folder lacks.
            var settingsFolder = Path.Combine(Globals.GetLocalDataFolder(commons.ApplicationType), "ringtones");
            ScanFolderForRingTones(settingsFolder);
        }

        private void ScanFolderForRingTones(string path)
        {
            logger.Trace("Scanning install folder '{0}' for ring tones", path);

            if (!Directory.Exists(path))
            {
                logger.Warn("Unable to search for ring tones, folder '{0}' does not exist.", path);
                return;
            }

            // Only the top level of the folder is searched. The key is the file name without its
            // extension, so Chime.wav becomes Chime. Keys compare case-sensitively, so names that
            // differ only in case are both kept.
            var files = Directory.GetFiles(path, "*.wav");
            if (!files.Any())
            {
                logger.Info("No files found in '{0}' folder.", path);
                return;
            }

            foreach (var file in files)
            {
                var filename = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrEmpty(filename))
                {
                    continue;
                }

                if (!ringToneDictionary.ContainsKey(filename))
                {
                    ringToneDictionary.Add(filename, file);
                }
            }
        }

        private bool PlayRingTone(RingtoneMappingViewModel mappingToPlay)
        {
            // Stops first, so even when a check below fails, nothing is left playing.
            audioPlayer.Stop();

            if (string.IsNullOrEmpty(mappingToPlay.KeyName) || !ringToneDictionary.ContainsKey(mappingToPlay.KeyName))
            {
                logger.Warn("Mapping was empty or was not contained in the dictionary.");
                return false;
            }

            if (settingsHandler.AudioSettings.RenderDevice == null)
            {
                logger.Warn("AudioSettings.RenderDevice is missing.");
                return false;
            }

            var path = ringToneDictionary[mappingToPlay.KeyName];

            try
            {
                // Only a NullReferenceException is caught here; any other exception from Open or
                // from setting Volume reaches the caller.
                audioPlayer.Open(path, settingsHandler.AudioSettings.RenderDevice.Id, !mappingToPlay.Mapping.Equals(Mapping.Door) && !mappingToPlay.Mapping.Equals(Mapping.StoreyCall));
                audioPlayer.Volume = settingsHandler.AudioSettings.RingtoneVolume;
            }
            catch (NullReferenceException)
            {
                logger.Error("Encountered a NullReferenceException while loading the audio settings.");
                return false;
            }

            try
            {
                audioPlayer.Play();
                IsPlaying = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Encountered an error while trying to play the file '{0}'", mappingToPlay.KeyName);
                return false;
            }

            return true;
        }

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISettingsHandler settingsHandler;
        private readonly IRingtoneRepositoryService ringToneRepository;
        private readonly AppCommons commons;
        private readonly AudioPlayer audioPlayer;
        /// <summary>
        /// Maps a tone name to its full file path; filled by LoadRingTones and read by every
        /// playback.
        /// </summary>
        private readonly Dictionary<string, string> ringToneDictionary = new Dictionary<string, string>();
        private readonly List<RingtoneMappingViewModel> ringToneMappings = new List<RingtoneMappingViewModel>();
        private readonly List<Mapping> systemMappingExceptions = new List<Mapping> { Mapping.Concierge, Mapping.External, Mapping.Favorite };
        /// <summary>
        /// CallId of the call whose tone the call overload last started; empty when nothing has
        /// been started or after the player stops.
        /// </summary>
        private string playingCallKey = string.Empty;
    }
}
