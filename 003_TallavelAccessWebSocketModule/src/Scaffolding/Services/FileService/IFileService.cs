/*
 * Describes downloading files by id, one or many at a time, then reading or deleting the stored
 * content, with an event once a download completes. TryGetFile and TryDeleteFile report through
 * their return value, and content comes back as a MemoryStream.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService
{
    using System;
    using System.IO;

    using Tallavel.Access.WebSocketModule.Services;

    /// <summary>
    /// Sorts a downloaded file as image, audio or video.
    /// </summary>
    public enum DownloadedFileType
    {
        Image,
        Audio,
        Video
    }

    /// <summary>
    /// A service which manages downloading files from JSON-WebSocket to ISIM.
    /// </summary>
    public interface IFileService : ICommonService, IDisposable
    {
        event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;
        
        void Initialize();

        void CleanUp();

        bool TryGetFile(in string fileId, out MemoryStream fileContent);

        bool TryDeleteFile(in string fileId);

        void DownloadFile(in string fileId);

        void DownloadFile(in string[] fileId);
    }
}
