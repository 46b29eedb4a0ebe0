using System;

namespace GarriTor.Wave
{
    /// <summary>
    /// Event arguments of <see cref="WaveInputSamplesAvailableHandler"/>, raised when the contents
    /// of the input buffer have changed.
    /// </summary>
    public class WaveInputEventArgs : EventArgs
    {
    }
}
