/*
 * Enumerations whose integer values are the codes exchanged with the PortSIP SDK. Code depends on
 * each member's number rather than its position, so every value is set explicitly. A cast to int
 * must keep these numbers unchanged.
 */
namespace PortSIP
{

    public enum AUDIOCODEC_TYPE
    {
        /// <summary>
        /// Values are explicit and not in ascending order: G729 is 18 while PCMU is 0. Moving a
        /// member does not change its code, but editing a number does.
        /// </summary>
        AUDIOCODEC_NONE = -1,
        AUDIOCODEC_G729 = 18,
        AUDIOCODEC_PCMA = 8,
        AUDIOCODEC_PCMU = 0,
        AUDIOCODEC_GSM = 3,
        AUDIOCODEC_G722 = 9,
        AUDIOCODEC_ILBC = 97,
        AUDIOCODEC_AMR = 98,
        AUDIOCODEC_AMRWB = 99,
        AUDIOCODEC_SPEEX = 100,
        AUDIOCODEC_SPEEXWB = 102,
        AUDIOCODEC_ISACWB = 103,
        AUDIOCODEC_ISACSWB = 104,
        AUDIOCODEC_G7221 = 121,
        AUDIOCODEC_OPUS = 105,
        AUDIOCODEC_DTMF = 101
    }

    public enum AUDIO_RECORDING_FILEFORMAT
    {
        FILEFORMAT_WAVE = 1,
        FILEFORMAT_AMR = 2
    }

    public enum DIRECTION_MODE
    {
        DIRECTION_NONE = 0x00,
        DIRECTION_SEND_RECV = 0x01,
        DIRECTION_SEND = 0x02,
        DIRECTION_RECV = 0x03,
        DIRECTION_INACTIVE = 0x04
    }

    public enum DTMF_METHOD
    {
        DTMF_RFC2833 = 0,
        DTMF_INFO = 1
    }

    public enum PORTSIP_LOG_LEVEL
    {
        /// <summary>
        /// Levels rise from 1 for errors to 4 for debug. NONE is -1, and no member uses 0.
        /// </summary>
        PORTSIP_LOG_NONE = -1,
        PORTSIP_LOG_ERROR = 1,
        PORTSIP_LOG_WARNING = 2,
        PORTSIP_LOG_INFO = 3,
        PORTSIP_LOG_DEBUG = 4
    }

    public enum RECORD_MODE
    {
        RECORD_NONE = 0x00,
        RECORD_RECV = 0x01,
        RECORD_SEND = 0x02,
        /// <summary>
        /// RECORD_BOTH equals RECORD_RECV | RECORD_SEND, since 1 | 2 = 3.
        /// </summary>
        RECORD_BOTH = 0x03
    }

    public enum SESSION_REFRESH_MODE
    {
        SESSION_REFERESH_UAC = 0,   // As a UAC mode
        SESSION_REFERESH_UAS = 1    // As a UAS mode
    }

    public enum SRTP_POLICY
    {
        SRTP_POLICY_NONE = 0,
        SRTP_POLICY_FORCE = 1,
        SRTP_POLICY_PREFER = 2
    }

    public enum TRANSPORT_TYPE
    {
        TRANSPORT_UDP = 0,
        TRANSPORT_TLS = 1,
        TRANSPORT_TCP = 2,
        TRANSPORT_PERS = 3
    }

    public enum VIDEOCODEC_TYPE
    {
        VIDEO_CODE_NONE = -1,
        VIDEO_CODEC_I420 = 113,
        VIDEO_CODEC_H263 = 34,
        VIDEO_CODEC_H263_1998 = 115,
        VIDEO_CODEC_H264 = 125,
        VIDEO_CODEC_VP8 = 120,
        VIDEO_CODEC_VP9 = 122
    }
}
