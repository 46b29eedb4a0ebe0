/*
 * Specializes the table service for the voicemail table and adds local handling of the audio files
 * that voicemail records point to. Downloads, lookups and deletions are delegated to the injected
 * file service. The constructor subscribes to that service's download-completed event, and
 * downloads of the audio type are re-raised as this service's own event args. The instance owns
 * the file service: Dispose removes the subscription and disposes the service, and repeated
 * Dispose calls do nothing.
 */
namespace Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService
{
  using System;
  using System.IO;
  using Common;
  using JetBrains.Annotations;
  using Ninject.Extensions.Logging;
  using Scaffolding;
  using Scaffolding.Services.EnvelopeService;
  using IFileService = Scaffolding.Services.FileService.IFileService;

  internal sealed class VoiceMailRecordsServiceImplementation : TableServiceBaseImplementation<VoicemailRecord>, IVoiceMailRecordsService
  {
    public VoiceMailRecordsServiceImplementation
    (
      [NotNull] ILogger         loggerParam,
      [NotNull] ClientInfo      clientInfo,
      [NotNull] WebSocketConnection webSocketConnection,
      [NotNull] IEnvelopeService    envelopeServiceParam,
      [NotNull] IFileService        fileServiceParam
    ) : base( loggerParam, clientInfo, webSocketConnection, envelopeServiceParam, RecordTableType.VoiceMail )
    {
      fileService_                    =  fileServiceParam;
      // This subscription is removed in Dispose. Without that, the file service would keep a
      // reference to this instance through the handler.
      fileService_.FileDownloadCompleted += FileService_FileDownloadCompleted;
    }


    public event EventHandler<FileDownloadCompletedEventArgs>? VoiceMailDownloadCompleted;


    public void DownloadVoiceMail(in string voiceMailFileName) => fileService_.DownloadFile( voiceMailFileName );


    /// <summary>
    /// The result and the stream come straight from the file service.
    /// </summary>
    public bool TryGetVoiceMail(in string fileName, out MemoryStream memoryStream)
    {
      if ( fileService_.TryGetFile( fileName, out memoryStream ))
        return true;

      return false;
    }

    public void DownloadContent(in VoicemailRecord wrappedRecord)
    {
      Logger.Debug( "VoiceMailRecord '{0}' downloading file '{1}'", wrappedRecord.Id, wrappedRecord.FileName );
      // FileName is null-forgiven here, so a record without a file name is passed through as null.
      fileService_.DownloadFile( wrappedRecord.FileName! );
    }


    /// <summary>
    /// The id is used only in the log message, and deletion depends on the file name alone.
    /// </summary>
    public bool TryDeleteContentFile(in Guid id, in string? voiceMailFileName)
    {
      Logger.Debug( "Deleting local file '{0}' for VoiceMailRecord '{1}'", voiceMailFileName, id );
      return fileService_.TryDeleteFile( voiceMailFileName );
    }


    public bool TryDeleteVoice(in VoicemailRecord voiceMail) => fileService_.TryDeleteFile( voiceMail.FileName );


    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }


    /// <summary>
    /// Disposal runs once. The flag is set even when disposing is false, so a later call returns
    /// early.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if ( isDisposed_ )
        return;

      if ( disposing )
      {
        // The null check guards against an unset file service before unsubscribing and disposing
        // it.
        if ( fileService_ != null! )
        {
          fileService_.FileDownloadCompleted -= FileService_FileDownloadCompleted;
          fileService_.Dispose();
        }
      }

      isDisposed_ = true;
    }


    private void OnVoiceMailDownloadCompleted([NotNull] FileDownloadCompletedEventArgs e)
      => VoiceMailDownloadCompleted?.Invoke( this, e );


    private void FileService_FileDownloadCompleted
    (
      object                     sender,
      Scaffolding.Services.FileService.FileDownloadCompletedEventArgs e
    )
    {
      // Completions for other file types are ignored, so only audio downloads surface as voicemail
      // events.
      if ( e.FileType != Scaffolding.Services.FileService.DownloadedFileType.Audio )
        return;

      // The event is re-created as this service's own args type, carrying only the file id and the
      // failure flag.
      OnVoiceMailDownloadCompleted( FileDownloadCompletedEventArgs.Create( e.FileId, e.HasFailed ));
    }

    private readonly IFileService fileService_;
    private          bool         isDisposed_;
  }
}
