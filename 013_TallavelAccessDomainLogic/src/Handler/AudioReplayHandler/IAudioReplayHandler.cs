using System;
using System.Collections.Generic;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services.PlaybackService;

namespace Tallavel.Access.DomainLogic.Handler.AudioReplayHandler
{
    /// <summary>
    /// Ring tones of incoming calls and the previews of the ring tone settings, with the mapping
    /// of call types and call numbers to ring tones.
    /// </summary>
    public interface IAudioReplayHandler
    {
        /// <summary>
        /// Raised when a settings preview ends or fails.
        /// </summary>
        event EventHandler SettingsRingToneJingleReplayFinished;

        IReadOnlyCollection<string> RingToneJingles { get; }

        IReadOnlyCollection<RingToneMapping> RingToneJingleMappings { get; }

        AudioDevice JingleAudioDevice { get; set; }

        Result PlayRingToneJingle(RingToneMapping mappingToPlay, bool loop);

        Result StopRingToneJingle();

        Result PlaySettingsRingToneJingle(string fileToPlay);

        Result StopSettingsRingToneJingle();

        Result AddOrUpdateUniqueRingToneMapping(RingToneMapping mapping);

        Result DeleteUniqueRingToneMapping(RingToneMapping mappingToDelete);

        void InitMappings();

        Result<RingToneMapping> ResolveJingle(string callNumber, CallType callType);
    }
}
