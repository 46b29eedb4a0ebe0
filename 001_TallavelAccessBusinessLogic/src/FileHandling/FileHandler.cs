/*
 * Forwards snapshot and voicemail download requests to the file service for the access user that
 * matches a system id, and turns the service's completion events into FileDownloadCompleted. An
 * unknown system id completes at once with an empty result instead of contacting the service.
 * Dispose releases the file service once.
 */
using System;
using System.Linq;

using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.FileHandling
{
  internal class FileHandler : IFileHandler
  {
    #region Fields

    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    private readonly IFileService fileService;
    private bool disposed;

    #endregion

    #region Constructors

    public FileHandler(IDataServiceFactory dataServiceFactory)
    {
      this.fileService = dataServiceFactory.CreateFileService();
      this.fileService.DownloadFileCompleted += this.FileService_DownloadFileCompleted;
    }

    #endregion

    #region Events

    public event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

    #endregion

    #region Interface Implementations

    /// <inheritdoc />
    public void DownloadFile(SupportedDownload downloadType, int systemId, string webResource)
    {
      // The system id selects the access user whose connection carries the download.
      var accessUser = this.fileService.AccessUsers.FirstOrDefault(au => au.Id.Equals(systemId));

      if (accessUser == null)
      {
        logger.Warn("No AccessUser with the Id '{0}' found.", systemId);
        // Callers still get a completion event, built from an empty string, when no user matches.
        this.OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(string.Empty));
        return;
      }

      logger.Debug("Requesting download of '{0}'", webResource);

      // Any other download type falls through without a request and without an event.
      switch (downloadType)
      {
        case SupportedDownload.Snapshot:
          this.fileService.DownloadFile(accessUser, UserTable.Snapshots, webResource);
          break;
        case SupportedDownload.Voicemail:
          this.fileService.DownloadFile(accessUser, UserTable.Voicemails, webResource);
          break;
      }
    }

    public void Dispose()
    {
      GC.SuppressFinalize(this);

      // dispose all child resources
      this.Dispose(true);
    }

    #endregion

    #region Methods

    protected virtual void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls do nothing, and a call with disposing false releases
      // nothing.
      if (this.disposed) return;
      // never dispose when disposing is false!
      if (!disposing) return;

      this.disposed = true;
      this.fileService?.Dispose();
    }

    protected virtual void OnFileDownloadCompleted(FileDownloadCompletedEventArgs e)
    {
      this.FileDownloadCompleted?.Invoke(this, e);
    }

    #endregion

    #region Event Handling

    private void FileService_DownloadFileCompleted(object sender, FileCompletedEventArgs e)
    {
      // Completions from any other table are ignored.
      if (e.Source == UserTable.Snapshots)
      {
        // Null and empty snapshot content is only logged; it is still passed on unchanged,
        // together with the file id.
        if (e.Content == null) logger.Debug("Downloaded content was null.");
        else if (e.Content.Length == 0) logger.Debug("Download was successful but did not contain any data.");
        this.OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(SupportedDownload.Snapshot, e.Content, e.FileId));
      }
      else if (e.Source == UserTable.Voicemails)
      {
        // A failed voicemail download is reported with null content, whatever the service
        // returned.
        this.OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(SupportedDownload.Voicemail, e.HasFailed ? null : e.Content, e.FileId));
      }
    }

    #endregion
  }
}
