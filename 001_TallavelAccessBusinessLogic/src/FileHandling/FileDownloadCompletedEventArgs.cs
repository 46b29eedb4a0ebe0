using System;
using System.IO;

namespace Tallavel.Access.BusinessLogic.FileHandling
{
    /// <summary>
    /// The <see cref="EventArgs"/> for <see cref="IFileDownloadHandler.FileDownloadCompleted"/>.
    /// </summary>
    public class FileDownloadCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// For this form, success means only that a non-empty path was given. Content stays null
        /// and Download keeps its default value.
        /// </summary>
        public FileDownloadCompletedEventArgs(string file)
        {
            WasSuccessful = !string.IsNullOrEmpty(file);
            Content = null;
            File = file;
        }

        /// <summary>
        /// Here success depends only on content being non-null; fileId may be null or empty.
        /// </summary>
        public FileDownloadCompletedEventArgs(SupportedDownload supportedDownload, MemoryStream content, string fileId)
        {
            Download = supportedDownload;
            Content = content;
            File = fileId;
            WasSuccessful = content != null;
        }

        /// <summary>
        /// Gets a value indicating whether the download was successful.
        /// </summary>
        public bool WasSuccessful { get; }

        /// <summary>
        /// Gets the file name of the downloaded file
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Gets or sets the <see cref="SupportedDownload"/>.
        /// </summary>
        public SupportedDownload Download { get; set; }

        /// <summary>
        /// Gets the content of the downloaded file
        /// </summary>
        public MemoryStream Content { get; }

        /// <summary>
        /// Factory method to create the event argument instance.
        /// </summary>
        /// <param name="fileLocation">File that has been downloaded</param>
        /// <returns><see cref="FileDownloadCompletedEventArgs"/></returns>
        public static FileDownloadCompletedEventArgs Create(string fileLocation)
        {
            return new FileDownloadCompletedEventArgs(fileLocation);
        }

        public static FileDownloadCompletedEventArgs Create(SupportedDownload supportedDownload, MemoryStream content, string fileId)
        {
            return new FileDownloadCompletedEventArgs(supportedDownload, content, fileId);
        }
    }
}
