/*
 * Turns an integer error code from the PortSIP SDK into the name of the matching PortSIP_Errors
 * constant, so a log line or message can show a readable label instead of a bare number. The
 * single method compares the code against the constants one by one in a fixed sequence. It returns
 * the first name whose constant equals the code, or an empty string when none does. It keeps no
 * state, so calls do not affect one another. Each returned string is a hand-written copy of a
 * constant's name, so a constant added to PortSIP_Errors stays unnamed here until a matching
 * branch is added.
 */
using System.Runtime.CompilerServices;

namespace PortSIP
{
    /// <summary>
    /// Static holder with no fields. GetErrorDescription takes no `this` parameter, so despite the
    /// class name it is called as PortSipExtensions.GetErrorDescription(code) and not as a method
    /// on an int.
    /// </summary>
    public static class PortSipExtensions
    {
        /// <summary>
        /// Works by linear search: each if compares one PortSIP_Errors member with value and
        /// returns at once on equality, so a call makes up to 112 comparisons and stops at the
        /// first hit. Order therefore matters: if two constants held the same number, the earlier
        /// branch's name would be returned and the later one could never be reached. For example, a
        /// code equal to PortSIP_Errors.ECorePortOutOfRange fails the eight checks above it and
        /// yields "ECorePortOutOfRange".
        /// </summary>
        public static string GetErrorDescription(int value)
        {
            // The session-id check runs first and is the only returned name without an "E" prefix.
            // A code equal to PortSIP_Errors.INVALID_SESSION_ID returns here before any ECore
            // comparison runs.
            if (PortSIP_Errors.INVALID_SESSION_ID == value)
                return "INVALID_SESSION_ID";

            // From here down to the muted-video check, every branch returns an "ECore" name. Each
            // string literal matches its constant's name exactly, which keeps a logged label
            // searchable against PortSIP_Errors.
            if (PortSIP_Errors.ECoreAlreadyInitialized == value)
                return "ECoreAlreadyInitialized";

            if (PortSIP_Errors.ECoreNotInitialized == value)
                return "ECoreNotInitialized";

            if (PortSIP_Errors.ECoreSDKObjectNull == value)
                return "ECoreSDKObjectNull";

            if (PortSIP_Errors.ECoreArgumentNull == value)
                return "ECoreArgumentNull";

            if (PortSIP_Errors.ECoreInitializeWinsockFailure == value)
                return "ECoreInitializeWinsockFailure";

            if (PortSIP_Errors.ECoreUserNameAuthNameEmpty == value)
                return "ECoreUserNameAuthNameEmpty";

            if (PortSIP_Errors.ECoreInitializeStackFailure == value)
                return "ECoreInitializeStackFailure";

            // The port checks run in this order: general port range, then the minimum and maximum
            // audio and video port ranges, then even-number checks, then overlap and range size. A
            // code matches only one of them unless constants repeat a number.
            if (PortSIP_Errors.ECorePortOutOfRange == value)
                return "ECorePortOutOfRange";

            if (PortSIP_Errors.ECoreAddTcpTransportFailure == value)
                return "ECoreAddTcpTransportFailure";

            if (PortSIP_Errors.ECoreAddTlsTransportFailure == value)
                return "ECoreAddTlsTransportFailure";

            if (PortSIP_Errors.ECoreAddUdpTransportFailure == value)
                return "ECoreAddUdpTransportFailure";

            if (PortSIP_Errors.ECoreMiniAudioPortOutOfRange == value)
                return "ECoreMiniAudioPortOutOfRange";

            if (PortSIP_Errors.ECoreMaxAudioPortOutOfRange == value)
                return "ECoreMaxAudioPortOutOfRange";

            if (PortSIP_Errors.ECoreMiniVideoPortOutOfRange == value)
                return "ECoreMiniVideoPortOutOfRange";

            if (PortSIP_Errors.ECoreMaxVideoPortOutOfRange == value)
                return "ECoreMaxVideoPortOutOfRange";

            if (PortSIP_Errors.ECoreMiniAudioPortNotEvenNumber == value)
                return "ECoreMiniAudioPortNotEvenNumber";

            if (PortSIP_Errors.ECoreMaxAudioPortNotEvenNumber == value)
                return "ECoreMaxAudioPortNotEvenNumber";

            if (PortSIP_Errors.ECoreMiniVideoPortNotEvenNumber == value)
                return "ECoreMiniVideoPortNotEvenNumber";

            if (PortSIP_Errors.ECoreMaxVideoPortNotEvenNumber == value)
                return "ECoreMaxVideoPortNotEvenNumber";

            if (PortSIP_Errors.ECoreAudioVideoPortOverlapped == value)
                return "ECoreAudioVideoPortOverlapped";

            if (PortSIP_Errors.ECoreAudioVideoPortRangeTooSmall == value)
                return "ECoreAudioVideoPortRangeTooSmall";

            // The registration, server and expiry names come next. Like every branch, each is
            // reached only after all earlier comparisons fail.
            if (PortSIP_Errors.ECoreAlreadyRegistered == value)
                return "ECoreAlreadyRegistered";

            if (PortSIP_Errors.ECoreSIPServerEmpty == value)
                return "ECoreSIPServerEmpty";

            if (PortSIP_Errors.ECoreExpiresValueTooSmall == value)
                return "ECoreExpiresValueTooSmall";

            if (PortSIP_Errors.ECoreCallIdNotFound == value)
                return "ECoreCallIdNotFound";

            if (PortSIP_Errors.ECoreNotRegistered == value)
                return "ECoreNotRegistered";

            if (PortSIP_Errors.ECoreCalleeEmpty == value)
                return "ECoreCalleeEmpty";

            if (PortSIP_Errors.ECoreInvalidUri == value)
                return "ECoreInvalidUri";

            if (PortSIP_Errors.ECoreAudioVideoCodecEmpty == value)
                return "ECoreAudioVideoCodecEmpty";

            if (PortSIP_Errors.ECoreNoFreeDialogSession == value)
                return "ECoreNoFreeDialogSession";

            if (PortSIP_Errors.ECoreCreateAudioChannelFailed == value)
                return "ECoreCreateAudioChannelFailed";

            if (PortSIP_Errors.ECoreSessionTimerValueTooSmall == value)
                return "ECoreSessionTimerValueTooSmall";

            if (PortSIP_Errors.ECoreAudioHandleNull == value)
                return "ECoreAudioHandleNull";

            if (PortSIP_Errors.ECoreVideoHandleNull == value)
                return "ECoreVideoHandleNull";

            if (PortSIP_Errors.ECoreCallIsClosed == value)
                return "ECoreCallIsClosed";

            if (PortSIP_Errors.ECoreCallAlreadyHold == value)
                return "ECoreCallAlreadyHold";

            if (PortSIP_Errors.ECoreCallNotEstablished == value)
                return "ECoreCallNotEstablished";

            if (PortSIP_Errors.ECoreCallNotHold == value)
                return "ECoreCallNotHold";

            // The returned text keeps the member's spelling exactly, as in "ECoreSipMessaegEmpty".
            // Any caller that compares against these strings must use the same spelling, not a
            // corrected one.
            if (PortSIP_Errors.ECoreSipMessaegEmpty == value)
                return "ECoreSipMessaegEmpty";

            if (PortSIP_Errors.ECoreSipHeaderNotExist == value)
                return "ECoreSipHeaderNotExist";

            if (PortSIP_Errors.ECoreSipHeaderValueEmpty == value)
                return "ECoreSipHeaderValueEmpty";

            if (PortSIP_Errors.ECoreSipHeaderBadFormed == value)
                return "ECoreSipHeaderBadFormed";

            if (PortSIP_Errors.ECoreBufferTooSmall == value)
                return "ECoreBufferTooSmall";

            if (PortSIP_Errors.ECoreSipHeaderValueListEmpty == value)
                return "ECoreSipHeaderValueListEmpty";

            if (PortSIP_Errors.ECoreSipHeaderParserEmpty == value)
                return "ECoreSipHeaderParserEmpty";

            if (PortSIP_Errors.ECoreSipHeaderValueListNull == value)
                return "ECoreSipHeaderValueListNull";

            if (PortSIP_Errors.ECoreSipHeaderNameEmpty == value)
                return "ECoreSipHeaderNameEmpty";

            // "ECoreAudioSampleNotmultiple" and the checks after it keep their members'
            // capitalisation as written. Returned strings are case-sensitive copies, so string
            // comparisons against them must match case exactly.
            if (PortSIP_Errors.ECoreAudioSampleNotmultiple == value)
                return "ECoreAudioSampleNotmultiple";

            if (PortSIP_Errors.ECoreAudioSampleOutOfRange == value)
                return "ECoreAudioSampleOutOfRange";

            if (PortSIP_Errors.ECoreInviteSessionNotFound == value)
                return "ECoreInviteSessionNotFound";

            if (PortSIP_Errors.ECoreStackException == value)
                return "ECoreStackException";

            if (PortSIP_Errors.ECoreMimeTypeUnknown == value)
                return "ECoreMimeTypeUnknown";

            if (PortSIP_Errors.ECoreDataSizeTooLarge == value)
                return "ECoreDataSizeTooLarge";

            if (PortSIP_Errors.ECoreSessionNumsOutOfRange == value)
                return "ECoreSessionNumsOutOfRange";

            if (PortSIP_Errors.ECoreNotSupportCallbackMode == value)
                return "ECoreNotSupportCallbackMode";

            if (PortSIP_Errors.ECoreNotFoundSubscribeId == value)
                return "ECoreNotFoundSubscribeId";

            if (PortSIP_Errors.ECoreCodecNotSupport == value)
                return "ECoreCodecNotSupport";

            if (PortSIP_Errors.ECoreCodecParameterNotSupport == value)
                return "ECoreCodecParameterNotSupport";

            if (PortSIP_Errors.ECorePayloadOutofRange == value)
                return "ECorePayloadOutofRange";

            if (PortSIP_Errors.ECorePayloadHasExist == value)
                return "ECorePayloadHasExist";

            if (PortSIP_Errors.ECoreFixPayloadCantChange == value)
                return "ECoreFixPayloadCantChange";

            if (PortSIP_Errors.ECoreCodecTypeInvalid == value)
                return "ECoreCodecTypeInvalid";

            if (PortSIP_Errors.ECoreCodecWasExist == value)
                return "ECoreCodecWasExist";

            if (PortSIP_Errors.ECorePayloadTypeInvalid == value)
                return "ECorePayloadTypeInvalid";

            if (PortSIP_Errors.ECoreArgumentTooLong == value)
                return "ECoreArgumentTooLong";

            // The check for "ECoreMiniRtpPortMustIsEvenNum" is separate from the audio and video
            // even-number checks above. It returns its own name only when value equals this
            // particular constant.
            if (PortSIP_Errors.ECoreMiniRtpPortMustIsEvenNum == value)
                return "ECoreMiniRtpPortMustIsEvenNum";

            if (PortSIP_Errors.ECoreCallInHold == value)
                return "ECoreCallInHold";

            if (PortSIP_Errors.ECoreNotIncomingCall == value)
                return "ECoreNotIncomingCall";

            if (PortSIP_Errors.ECoreCreateMediaEngineFailure == value)
                return "ECoreCreateMediaEngineFailure";

            if (PortSIP_Errors.ECoreAudioCodecEmptyButAudioEnabled == value)
                return "ECoreAudioCodecEmptyButAudioEnabled";

            if (PortSIP_Errors.ECoreVideoCodecEmptyButVideoEnabled == value)
                return "ECoreVideoCodecEmptyButVideoEnabled";  

            if (PortSIP_Errors.ECoreNetworkInterfaceUnavailable == value)
                return "ECoreNetworkInterfaceUnavailable";

            if (PortSIP_Errors.ECoreWrongDTMFTone == value)
                return "ECoreWrongDTMFTone";

            // The two license-key checks return distinct names, so a caller can tell a wrong key
            // apart from a trial key by the string alone.
            if (PortSIP_Errors.ECoreWrongLicenseKey == value)
                return "ECoreWrongLicenseKey";

            if (PortSIP_Errors.ECoreTrialVersionLicenseKey == value)
                return "ECoreTrialVersionLicenseKey";

            if (PortSIP_Errors.ECoreOutgoingAudioMuted == value)
                return "ECoreOutgoingAudioMuted";

            if (PortSIP_Errors.ECoreOutgoingVideoMuted == value)
                return "ECoreOutgoingVideoMuted";

            // The "EAudio" group starts here. A code reaches these checks only after failing every
            // session and ECore comparison above. Names stay in the order of the branches: file
            // name, channel, recording and playback registration, statistics, playback,
            // conference, file and codec checks.
            if (PortSIP_Errors.EAudioFileNameEmpty == value)
                return "EAudioFileNameEmpty";

            if (PortSIP_Errors.EAudioChannelNotFound == value)
                return "EAudioChannelNotFound";

            if (PortSIP_Errors.EAudioStartRecordFailure == value)
                return "EAudioStartRecordFailure";

            if (PortSIP_Errors.EAudioRegisterRecodingFailure == value)
                return "EAudioRegisterRecodingFailure";

            if (PortSIP_Errors.EAudioRegisterPlaybackFailure == value)
                return "EAudioRegisterPlaybackFailure";

            if (PortSIP_Errors.EAudioGetStatisticsFailure == value)
                return "EAudioGetStatisticsFailure";

            if (PortSIP_Errors.EAudioIsPlaying == value)
                return "EAudioIsPlaying";

            if (PortSIP_Errors.EAudioPlayObjectNotExist == value)
                return "EAudioPlayObjectNotExist";

            if (PortSIP_Errors.EAudioPlaySteamNotEnabled == value)
                return "EAudioPlaySteamNotEnabled";

            if (PortSIP_Errors.EAudioRegisterCallbackFailure == value)
                return "EAudioRegisterCallbackFailure";

            if (PortSIP_Errors.EAudioCreateAudioConferenceFailure == value)
                return "EAudioCreateAudioConferenceFailure";

            if (PortSIP_Errors.EAudioOpenPlayFileFailure == value)
                return "EAudioOpenPlayFileFailure";

            if (PortSIP_Errors.EAudioPlayFileModeNotSupport == value)
                return "EAudioPlayFileModeNotSupport";

            if (PortSIP_Errors.EAudioPlayFileFormatNotSupport == value)
                return "EAudioPlayFileFormatNotSupport";

            if (PortSIP_Errors.EAudioPlaySteamAlreadyEnabled == value)
                return "EAudioPlaySteamAlreadyEnabled";

            if (PortSIP_Errors.EAudioCreateRecordFileFailure == value)
                return "EAudioCreateRecordFileFailure";

            if (PortSIP_Errors.EAudioCodecNotSupport == value)
                return "EAudioCodecNotSupport";

            if (PortSIP_Errors.EAudioPlayFileNotEnabled == value)
                return "EAudioPlayFileNotEnabled";

            if (PortSIP_Errors.EAudioPlayFileUnknowSeekOrigin == value)
                return "EAudioPlayFileUnknowSeekOrigin";

            // This and the matching EVideo device-id check return different names. The caller can
            // therefore tell from the string whether an audio or a video device id was rejected.
            if (PortSIP_Errors.EAudioCantSetDeviceIdDuringCall == value)
                return "EAudioCantSetDeviceIdDuringCall";

            // The "EVideo" group starts here and is reached only after every EAudio comparison
            // fails. It covers file name, device name and id, capture, channel, sending,
            // statistics, AVI playback and sending, recording codec, and capture rotation and
            // resolution.
            if (PortSIP_Errors.EVideoFileNameEmpty == value)
                return "EVideoFileNameEmpty";

            if (PortSIP_Errors.EVideoGetDeviceNameFailure == value)
                return "EVideoGetDeviceNameFailure";

            if (PortSIP_Errors.EVideoGetDeviceIdFailure == value)
                return "EVideoGetDeviceIdFailure";

            if (PortSIP_Errors.EVideoStartCaptureFailure == value)
                return "EVideoStartCaptureFailure";

            if (PortSIP_Errors.EVideoChannelNotFound == value)
                return "EVideoChannelNotFound";

            if (PortSIP_Errors.EVideoStartSendFailure == value)
                return "EVideoStartSendFailure";

            if (PortSIP_Errors.EVideoGetStatisticsFailure == value)
                return "EVideoGetStatisticsFailure";

            if (PortSIP_Errors.EVideoStartPlayAviFailure == value)
                return "EVideoStartPlayAviFailure";

            if (PortSIP_Errors.EVideoSendAviFileFailure == value)
                return "EVideoSendAviFileFailure";

            if (PortSIP_Errors.EVideoRecordUnknowCodec == value)
                return "EVideoRecordUnknowCodec";

            if (PortSIP_Errors.EVideoCantSetDeviceIdDuringCall == value)
                return "EVideoCantSetDeviceIdDuringCall";

            if (PortSIP_Errors.EVideoUnsupportCaptureRotate == value)
                return "EVideoUnsupportCaptureRotate";

            // The "ECoreVideoCodecEmptyButVideoEnabled" and "EVideoUnsupportCaptureResolution"
            // lines carry trailing spaces after the semicolon. These spaces are outside the string
            // literals, so they do not change the returned names.
            if (PortSIP_Errors.EVideoUnsupportCaptureResolution == value)
                return "EVideoUnsupportCaptureResolution";  

            // This last comparison is the only one with the "EDevice" prefix. Its name differs
            // from "EVideoGetDeviceNameFailure", so the two constants can be told apart in output
            // even though their names look alike.
            if (PortSIP_Errors.EDeviceGetDeviceNameFailure == value)
                return "EDeviceGetDeviceNameFailure";  

            // Reached only when value equals none of the constants checked above. This happens for
            // any number PortSIP_Errors does not define, and for a constant added there without a
            // branch here. The method never returns null, so callers should test for an empty
            // string (for example with string.IsNullOrEmpty) and then fall back to printing the
            // numeric code.
            return string.Empty;
        }
    }

}
