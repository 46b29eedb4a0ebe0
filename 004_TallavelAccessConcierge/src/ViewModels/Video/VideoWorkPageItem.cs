namespace Tallavel.Access.Concierge.ViewModels.Video
{
    /// <summary>
    /// Sections of the video work page, one per entry.
    /// </summary>
    public enum VideoWorkPageItem
    {
        Observation, // Home Beobachtung
        Scan, // Scan
        ImageMemory // Bildspeicher
    }
}
