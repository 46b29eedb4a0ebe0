namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService
{
    using System;

    /// <summary>
    /// Reports a finished download of the file FileId, of what kind it is and whether it failed.
    /// </summary>
    public class FileDownloadCompletedEventArgs : EventArgs
    {
        private FileDownloadCompletedEventArgs(string fileId, DownloadedFileType fileType, bool hasFailed)
        {
            FileId = fileId;
            FileType = fileType;
            HasFailed = hasFailed;
        }

        public string FileId { get; }

        public DownloadedFileType FileType { get; }

        public bool HasFailed { get; }

        public static FileDownloadCompletedEventArgs Create(string fileId, DownloadedFileType fileType, bool hasFailed)
        {
            return new FileDownloadCompletedEventArgs(fileId, fileType, hasFailed);
        }
    }
}
