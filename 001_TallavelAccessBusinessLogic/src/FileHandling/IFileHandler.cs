/*
 * DownloadFile returns void, so a caller learns of the result only through FileDownloadCompleted.
 */
using System;

namespace Tallavel.Access.BusinessLogic.FileHandling
{
    public interface IFileHandler: IDisposable
    {
        event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        void DownloadFile(SupportedDownload downloadType, int systemId, string webResource);
    }
}
