namespace Tallavel.Access.BusinessLogic.FileHandling
{
    /// <summary>
    /// These are the kinds of file DownloadFile can fetch.
    /// </summary>
    public enum SupportedDownload
    {
        Snapshot,
        Voicemail,

        // Snapshots are JPEG images.
        JpgImage = Snapshot
    }
}
