namespace GarriTor.Wave
{
    /// <summary>
    /// Indicates that the contents of the input buffer have changed.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    public delegate void WaveInputSamplesAvailableHandler(object sender, WaveInputEventArgs e);
}
