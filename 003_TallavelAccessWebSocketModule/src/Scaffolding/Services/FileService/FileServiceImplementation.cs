/*
 * Fetches record-table attachments on request and keeps their decoded bytes in memory, keyed by
 * the file name the caller passed. DownloadFile picks the table from the file extension and sends
 * a TableGetAttachment request. The reply is handled in the send callback, which strips an
 * optional data-URL prefix, decodes the base64 text and stores the bytes. Both early rejections
 * and reply handling report through FileDownloadCompleted, with HasFailed set when nothing was
 * stored. Callers then read the stored bytes with TryGetFile, drop them with TryDeleteFile, or
 * clear everything through Initialize, CleanUp or Dispose.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;

    using EnvelopeService;

    using Ninject.Extensions.Logging;

    using Protocol;
    using Protocol.Payload;

    using WebSocketModule.Services;
    using WebSocketModule.Services.Common;

    /// <summary>
    /// Downloads the attachments of the record tables with TableGetAttachment and keeps their
    /// content in memory, keyed by file name. The table is told by the file's kind: pictures belong
    /// to the image memory, sound files to the voicemail. The server answers with the content as
    /// base64 text, optionally behind a "data:...;base64," prefix.
    /// </summary>
    internal sealed class FileServiceImplementation : BaseServiceImplementation, IFileService
    {
        /// <summary>
        /// Ends the header of a data URL. The text after it is the base64 content.
        /// </summary>
        private const string Base64Marker = ";base64,";

        /// <summary>
        /// Concurrent, so the reply callbacks and the readers can use it from different threads.
        /// Downloading the same name again replaces the stored bytes.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> files_ = new ConcurrentDictionary<string, byte[]>();
        private bool disposed_;

        public FileServiceImplementation(ILogger loggerParam, ClientInfo clientInfo,
                                         WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam)
            : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
        {
        }

        public event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        public void Initialize()
        {
            // Starts with an empty store, dropping files from an earlier session.
            files_.Clear();
        }

        public void CleanUp()
        {
            files_.Clear();
        }

        public bool TryGetFile(in string fileId, out MemoryStream fileContent)
        {
            fileContent = null;
            if (string.IsNullOrEmpty(fileId) || !files_.TryGetValue(fileId, out var content))
            {
                return false;
            }

            // The stream wraps the stored array read-only. Each call gets a new stream at position
            // 0.
            fileContent = new MemoryStream(content, false);
            return true;
        }

        public bool TryDeleteFile(in string fileId)
        {
            // False for an empty id or a name that is not stored.
            return !string.IsNullOrEmpty(fileId) && files_.TryRemove(fileId, out _);
        }

        public void DownloadFile(in string fileId)
        {
            var fileName = fileId;
            // The type comes from the extension. "photo.JPG" gives Image and thus ImageMemory.
            // "msg.wav", or a name without extension, gives Audio and thus VoiceMail. "clip.mp4"
            // gives Video and so has no table.
            var fileType = GetFileType(fileName);

            // Video files and empty names fail at once: the failure event is raised and no request
            // is sent.
            if (string.IsNullOrEmpty(fileName) || !TryGetTable(fileType, out var table))
            {
                Logger.Warn("No table holds the file '{0}', download not possible.", fileName);
                OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(fileName, fileType, true));
                return;
            }

            var envelope = EnvelopeService.CreateEnvelope<TableGetAttachmentPayload>(WebSocketClientCommand.TableGetAttachment, ClientInfo.SessionId, out _);
            envelope.Meta.Language = ClientInfo.Language;
            // A CTI client asks with its CTI entity id instead of its own.
            envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
            envelope.Data.TableId = table;
            envelope.Data.File = fileName;

            Logger.Debug("Downloading file '{0}' from table [{1}].", fileName, table);
            // The callback captures name and type, so the reply can be stored and reported under
            // the requested name. The meta Guid is not kept.
            SendEnvelope(envelope, (received, hasFailed) => HandleReceivedTableGetAttachmentCommand(fileName, fileType, received, hasFailed));
        }

        public void DownloadFile(in string[] fileId)
        {
            // One request per entry, so a name listed twice is downloaded twice.
            foreach (var file in fileId)
            {
                DownloadFile(file);
            }
        }

        public void Dispose()
        {
            if (disposed_)
            {
                return;
            }

            // Only the first call clears the store; later calls return early.
            files_.Clear();
            disposed_ = true;
        }

        private static DownloadedFileType GetFileType(string fileName)
        {
            // The extension is lower-cased, so ".PNG" matches. A null name reads as empty and
            // falls to Audio.
            switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp":
                case ".gif":
                    return DownloadedFileType.Image;
                case ".mp4":
                case ".avi":
                case ".h264":
                    return DownloadedFileType.Video;
                default:
                    return DownloadedFileType.Audio;
            }
        }

        private static bool TryGetTable(DownloadedFileType fileType, out RecordTableType table)
        {
            // Only Image and Audio map to a table. Every other type yields None, which makes
            // TryGetTable return false.
            table = fileType == DownloadedFileType.Image ? RecordTableType.ImageMemory
                  : fileType == DownloadedFileType.Audio ? RecordTableType.VoiceMail
                  : RecordTableType.None;
            return table != RecordTableType.None;
        }

        private void HandleReceivedTableGetAttachmentCommand(string fileName, DownloadedFileType fileType, Envelope envelope, bool hasFailed)
        {
            var content = envelope as EnvelopeStringData;
            // The reply must be read as EnvelopeStringData, carry status 200 and hold non-empty
            // data. Otherwise the download fails and nothing is stored.
            if (hasFailed || content == null || !Equals(content.Meta.Status, HttpStatusCode.OK) || string.IsNullOrEmpty(content.Data))
            {
                Logger.Warn("Download of file '{0}' has failed.", fileName);
                OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(fileName, fileType, true));
                return;
            }

            var text = content.Data;
            var markerIndex = text.IndexOf(Base64Marker, StringComparison.Ordinal);
            // The prefix is removed only when the text starts with "data:" and contains the
            // marker. "data:image/png;base64,iVBOR..." becomes "iVBOR...", while plain base64
            // stays as it is.
            if (text.StartsWith("data:", StringComparison.Ordinal) && markerIndex >= 0)
            {
                text = text.Substring(markerIndex + Base64Marker.Length);
            }

            try
            {
                // The indexer adds or overwrites the entry for this name.
                files_[fileName] = Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                // Text that is not valid base64 leaves the store unchanged and is reported as
                // failed.
                Logger.Warn("Content of file '{0}' is no base64 text.", fileName);
                OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(fileName, fileType, true));
                return;
            }

            Logger.Debug("File '{0}' downloaded.", fileName);
            OnFileDownloadCompleted(FileDownloadCompletedEventArgs.Create(fileName, fileType, false));
        }

        private void OnFileDownloadCompleted(FileDownloadCompletedEventArgs e)
        {
            FileDownloadCompleted?.Invoke(this, e);
        }
    }
}
