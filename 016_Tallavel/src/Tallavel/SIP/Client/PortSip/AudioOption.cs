namespace Tallavel.SIP.Client.PortSip
{
    /// <summary>
    /// Audio processing features that can be switched on or off separately.
    /// </summary>
    public enum AudioOption
    {
        /// <summary>
        /// Echo cancellatioN.
        /// </summary>
        Aec,

        /// <summary>
        /// Automatic gain control.
        /// </summary>
        Agc,

        /// <summary>
        /// Automatic noise suppression.
        /// </summary>
        Ans,

        /// <summary>
        /// Comfort noise generator.
        /// </summary>
        Cng,

        /// <summary>
        /// Voice activity detector.
        /// </summary>
        Vad
    }
}
