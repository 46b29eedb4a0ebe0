/*
 * Exposes the image memory table: it asks the server to grab a picture from a camera, and it looks
 * up, downloads and deletes the image files of image memory records through a file service. A
 * picture request goes out as an envelope, and its reply is handled by
 * HandleReceivedClientGrabPicCommand and reported through ImageMemoryCreationTriggered. Downloads
 * finish later in the file service; its completion event is filtered to images and raised again as
 * ContentDownloadCompleted. Record deletion comes from the table base class, and the explicit
 * interface members only forward calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.ImageMemoryService
{
  /// <summary>
  /// A table row whose file name, serialized as "file", is the key for every local file lookup,
  /// download and delete in this class.
  /// </summary>
  public class ImageMemoryRecord : BaseRecord
  {
    [System.Text.Json.Serialization.JsonPropertyName("file")]
    public string FileName { get; set; }
  }

  internal sealed class ImageMemoryServiceImplementation :
    TableServiceBaseImplementation<ImageMemoryRecord>, IImageMemoryService, IDisposable
  {
    #region Events

    public event EventHandler<Common.FileDownloadCompletedEventArgs> ContentDownloadCompleted;

    public event EventHandler<RequestResponseEventArgs> ImageMemoryCreationTriggered;

    #endregion

    #region Constructors

    public ImageMemoryServiceImplementation(ILogger loggerParam, ClientInfo clientInfo,
      WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam,
      IFileService fileServiceParam)
      : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam,
        RecordTableType.ImageMemory)
    {
      fileService_ = fileServiceParam;

      // Dispose removes this handler again before it disposes the file service.
      fileService_.FileDownloadCompleted += FileService_FileDownloadCompleted;
    }

    #endregion

    #region IImageMemoryService

    public bool TriggerImageMemoryCreation(string cameraEntityId)
    {
      // A null or empty camera id sends nothing and returns false. True only means the request was
      // sent; the server's answer arrives later through ImageMemoryCreationTriggered.
      if (string.IsNullOrEmpty(cameraEntityId))
      {
        Logger.Warn("Parameter '{0}' was empty", nameof(cameraEntityId));
        return false;
      }

      Envelope<ClientGrabPicPayload> envelope =
        EnvelopeService.CreateEnvelope<ClientGrabPicPayload>(WebSocketClientCommand.ClientGrabPic,
          ClientInfo.SessionId, out Guid _);

      envelope.Data.CameraEntityId = cameraEntityId;

      SendEnvelope(envelope, HandleReceivedClientGrabPicCommand);

      return true;
    }

    /// <summary>
    /// Looks only in the local file service, by file name; the id is used just for logging. On
    /// false the file can be fetched with DownloadContent, whose result arrives through
    /// ContentDownloadCompleted.
    /// </summary>
    public bool TryGetContent(in Guid id, in string fileName, out MemoryStream memoryStream)
    {
      Logger.Debug("Get content for ImageMemory '{0}'", id);

      if (fileService_.TryGetFile(in fileName, out memoryStream))
      {
        Logger.Debug("... content already downloaded.");
        return true;
      }

      Logger.Debug("... content not found.");
      return false;
    }

    public void DownloadContent(in Guid id, in string fileName)
    {
      Logger.Debug("ImageMemory '{0}' downloading file '{1}'", id, fileName);

      fileService_.DownloadFile(in fileName);
    }

    public bool TryDeleteContentFile(in Guid id, in string fileName)
    {
      Logger.Debug("Deleting local file '{0}' for ImageMemory '{1}'", fileName, id);

      return fileService_.TryDeleteFile(in fileName);
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The isDisposed_ flag makes repeated calls do nothing. The file service is only touched when
    /// disposing is true.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (isDisposed_)
      {
        return;
      }

      if (disposing && fileService_ != null)
      {
        fileService_.FileDownloadCompleted -= FileService_FileDownloadCompleted;

        fileService_.Dispose();
      }

      isDisposed_ = true;
    }

    #endregion

    #region Event handling

    private void OnContentDownloadCompleted(Common.FileDownloadCompletedEventArgs e)
    {
      ContentDownloadCompleted?.Invoke(this, e);
    }

    private void OnImageMemoryCreationTriggered(RequestResponseEventArgs e)
    {
      ImageMemoryCreationTriggered?.Invoke(this, e);
    }

    #endregion

    #region Command response handling

    private void FileService_FileDownloadCompleted(object sender, Scaffolding.Services.FileService.FileDownloadCompletedEventArgs e)
    {
      // Downloads of other file types also pass through this file service and are ignored here, so
      // ContentDownloadCompleted reports images only.
      if (e.FileType != DownloadedFileType.Image) return;

      OnContentDownloadCompleted(Common.FileDownloadCompletedEventArgs.Create(e.FileId, e.HasFailed));
    }

    private void HandleReceivedClientGrabPicCommand(Envelope envelope, bool hasFailed)
    {
      // A transport failure, or a reply that does not cast to a boolean payload, is reported with
      // the failure flag set to true.
      if (hasFailed || !envelope.CastToEnvelope(out Envelope<bool> castedEnvelope))
      {
        Logger.Warn("Creation of ImageMemory request '{0}' has failed.", envelope.Meta.Guid);
        OnImageMemoryCreationTriggered(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));

        return;
      }

      Logger.Debug("Creation of ImageMemory request '{0}' has {1}.", castedEnvelope.Meta.Guid,
        castedEnvelope.Data ? "succeeded" : "failed");

      // The second argument is a failure flag, so it is the negated server answer: Data true gives
      // false (succeeded), and Data false gives true (failed).
      OnImageMemoryCreationTriggered(
        RequestResponseEventArgs.Create(castedEnvelope.Meta.Guid, !castedEnvelope.Data));
    }

    #endregion

    #region Variables

    private readonly IFileService fileService_;

    private bool isDisposed_;

    #endregion

    #region IImageMemoryService

    /// <summary>
    /// Each explicit interface member only forwards to the public method of the same name.
    /// </summary>
    bool IImageMemoryService.TryGetContent(in Guid id, in string fileName, out MemoryStream memoryStream)
    {
      return TryGetContent(in id, in fileName, out memoryStream);
    }

    void IImageMemoryService.DownloadContent(in Guid id, in string fileName)
    {
      DownloadContent(in id, in fileName);
    }

    bool IImageMemoryService.TryDeleteContentFile(in Guid id, in string fileName)
    {
      return TryDeleteContentFile(in id, in fileName);
    }

    #endregion

    #region ITableService<ImageMemoryRecord>

    /// <summary>
    /// Both deletion forms, by record or by id, are handled by the table base class and return the
    /// request id it gives back.
    /// </summary>
    Guid ITableService<ImageMemoryRecord>.DeleteRecords(in IReadOnlyCollection<ImageMemoryRecord> records)
    {
      return DeleteRecords(in records);
    }

    Guid ITableService<ImageMemoryRecord>.DeleteRecords(in IReadOnlyCollection<Guid> records)
    {
      return DeleteRecords(in records);
    }

    #endregion
  }
}
