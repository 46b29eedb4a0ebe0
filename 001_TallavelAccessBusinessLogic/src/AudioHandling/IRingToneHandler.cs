/*
 * Contract for ring tone playback and for mappings that tie a tone to a call kind or a caller
 * number. Tone files are loaded with LoadRingTones and mappings with LoadMappings. In
 * RingtoneHandler, SystemMappings and UniqueMappings split the mappings on the Unique value.
 * PlayRingTone chooses a tone for a call, StopRingTone ends it, and RingTonePlaybackFinished
 * follows the player's stop.
 */
using Tallavel.Access.BusinessLogic.CallHandling;
using System;
using System.Collections.Generic;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    public interface IRingtoneHandler
    {
        event EventHandler RingTonePlaybackFinished;

        IReadOnlyCollection<string> AvailableRingTones { get; }

        IReadOnlyCollection<RingtoneMappingViewModel> SystemMappings { get; }

        IReadOnlyCollection<RingtoneMappingViewModel> UniqueMappings { get; }

        bool IsPlaying { get; }

        void LoadRingTones();

        void LoadMappings();

        void SaveMappings(List<RingtoneMappingViewModel> mappingList);

        void SaveMapping(RingtoneMappingViewModel mapping);

        void AddMapping(RingtoneMappingViewModel mapping);

        void RemoveMapping(RingtoneMappingViewModel mapping);

        void Reset();

        void PlayRingTone(CallViewModel callViewModel);

        bool PlayRingTone(string key);

        void StopRingTone(string callId = "");

    }
}
