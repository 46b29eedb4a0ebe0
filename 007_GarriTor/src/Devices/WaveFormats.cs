using System;

namespace GarriTor.Devices
{
    /// <summary>
    /// Represents a set of wave formats, 
    /// which specify both the requested format and the high-order bits
    /// on return to indicate the formats that are supported.
    /// </summary>
    [Flags()]
    public enum WaveFormats
    {
        /// <summary>11.025 kHz, Mono, 8-bit format</summary>
        WaveFormat_1M08 = 0x00000001,
        /// <summary>11.025 kHz, Stereo, 8-bit format</summary>
        WaveFormat_1S08 = 0x00000002,
        /// <summary>11.025 kHz, Mono, 16-bit format</summary>
        WaveFormat_1M16 = 0x00000004,
        /// <summary>11.025 kHz, Stereo, 16-bit format</summary>
        WaveFormat_1S16 = 0x00000008,
        /// <summary>22.05 kHz, Mono, 8-bit format</summary>
        WaveFormat_2M08 = 0x00000010,
        /// <summary>22.05 kHz, Stereo, 8-bit format</summary>
        WaveFormat_2S08 = 0x00000020,
        /// <summary>22.05 kHz, Mono, 16-bit format</summary>
        WaveFormat_2M16 = 0x00000040,
        /// <summary>22.05 kHz, Stereo, 16-bit format</summary>
        WaveFormat_2S16 = 0x00000080,
        /// <summary>44.1 kHz, Mono, 8-bit format</summary>
        WaveFormat_44M08 = 0x00000100,
        /// <summary>44.1 kHz, Stereo, 8-bit format</summary>
        WaveFormat_44S08 = 0x00000200,
        /// <summary>44.1 kHz, Mono, 16-bit format</summary>
        WaveFormat_44M16 = 0x00000400,
        /// <summary>44.1 kHz, Stereo, 16-bit format</summary>
        WaveFormat_44S16 = 0x00000800,
        /// <summary>48 kHz, Mono, 8-bit format</summary>
        WaveFormat_48M08 = 0x00001000,
        /// <summary>48 kHz, Stereo, 8-bit format</summary>
        WaveFormat_48S08 = 0x00002000,
        /// <summary>48 kHz, Mono, 16-bit format</summary>
        WaveFormat_48M16 = 0x00004000,
        /// <summary>48 kHz, Stereo, 16-bit format</summary>
        WaveFormat_48S16 = 0x00008000,
        /// <summary>96 kHz, Mono, 8-bit format</summary>
        WaveFormat_96M08 = 0x00010000,
        /// <summary>96 kHz, Stereo, 8-bit format</summary>
        WaveFormat_96S08 = 0x00020000,
        /// <summary>96 kHz, Mono, 16-bit format</summary>
        WaveFormat_96M16 = 0x00040000,
        /// <summary>96 kHz, Stereo, 16-bit format</summary>
        WaveFormat_96S16 = 0x00080000
    }
}
