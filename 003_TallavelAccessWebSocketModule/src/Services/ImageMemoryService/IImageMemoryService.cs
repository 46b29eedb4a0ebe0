namespace Tallavel.Access.WebSocketModule.Services.ImageMemoryService
{
    using System;
    using System.IO;

    using Common;

    /// <summary>
    ///   A service which capsulates all required access to the image memory of a ClientServer (Server),
    ///   with which the user agent is connected.
    /// </summary>
    public interface IImageMemoryService : ITableService<ImageMemoryRecord>, IDisposable
    {
        /// <summary>
        ///   An event which is raised, when the download of a ContentFile data has been completed successfully.
        /// </summary>
        event EventHandler<FileDownloadCompletedEventArgs> ContentDownloadCompleted;

        /// <summary>
        ///   An event which is raised, when a response to an image memory creation trigger has been received.
        /// </summary>
        event EventHandler<RequestResponseEventArgs> ImageMemoryCreationTriggered;

        /// <summary>
        ///   Sends the trigger command to the ClientServ (Server) to create a new image memory record.
        /// </summary>
        /// <param name="cameraEntityId">
        ///   <para>
        ///     *MANDATORY*
        ///   </para>
        ///   <para>
        ///     The camera entity id which shall be taken for the image memory record creation.
        ///   </para>
        /// </param>
        bool TriggerImageMemoryCreation(string cameraEntityId);

        /// <summary>
        ///   Gets the content data of a specific ImageMemory record via MemoryStream instance.
        /// </summary>
        /// <param name="id">
        ///   <para>
        ///     *MANDATORY*
        ///   </para>
        ///   <para>
        ///     The Guid of the Record from which the content file shall be extracted.
        ///   </para>
        /// </param>
        /// <param name="fileName">
        ///   <para>
        ///     *MANDATORY*
        ///   </para>
        ///   <para>
        ///     The name of the file to download.
        ///   </para>
        /// </param>
        bool TryGetContent(in Guid id, in string fileName, out MemoryStream memoryStream);

        /// <summary>
        ///   Downloads the content of an ImageMemory record from the server and stores it inside ISIM.
        /// </summary>
        /// <param name="id">
        ///   <para>
        ///     *MANDATORY*
        ///   </para>
        ///   <para>
        ///     The Guid of the Record from which the content file shall be extracted.
        ///   </para>
        /// </param>
        /// <param name="fileName">
        ///   <para>
        ///     *MANDATORY*
        ///   </para>
        ///   <para>
        ///     The name of the file to download.
        ///   </para>
        /// </param>
        void DownloadContent(in Guid id, in string fileName);

        /// <summary>
        /// Counterpart to TryGetContent: it takes a record Guid and a file name and reports the
        /// outcome as a bool. The "in" modifier passes both arguments by read-only reference. Per
        /// the summaries above, DownloadContent returns nothing, and only a successful download
        /// raises ContentDownloadCompleted.
        /// </summary>
        bool TryDeleteContentFile(in Guid id, in string fileName);
    }
}
