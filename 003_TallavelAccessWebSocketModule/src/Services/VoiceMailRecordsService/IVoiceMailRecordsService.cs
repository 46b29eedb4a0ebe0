using System;
using System.IO;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService
{
    /// <summary>
    /// Provides methods for receiving and handling voice mail records.
    /// </summary>
    public interface IVoiceMailRecordsService : ITableService<VoicemailRecord>
    {
        /// <summary>
        /// Occurs when a voice mail download is completed.
        /// </summary>
        event EventHandler<FileDownloadCompletedEventArgs> VoiceMailDownloadCompleted;

        /// <summary>
        /// Downloads the specified voice mail file.
        /// </summary>
        /// <param name="voiceMailFileName">The file name of the voice mail file.</param>
        void DownloadVoiceMail(in string voiceMailFileName);

        /// <summary>
        /// Attempts to retrieve the contents of the voice mail file and writes it in the memory stream.
        /// </summary>
        /// <param name="fileName">The file name of the voice mail file.</param>
        /// <param name="memoryStream">When the requested voice mail file is present in the local library,
        ///     his content is returned through this output parameter.</param>
        /// <returns><b>true</b> when voice mail file content is receivable even if the download is in progress,
        ///     otherwise <b>false</b>.</returns>
        bool TryGetVoiceMail(in string fileName, out MemoryStream memoryStream);

        /// <summary>
        /// Unlike DownloadVoiceMail, this takes the whole VoicemailRecord, passed as a read-only
        /// reference that the method cannot reassign.
        /// </summary>
        void DownloadContent(in VoicemailRecord wrappedRecord);
        /// <summary>
        /// Needs both the record id and the file name; a failure is reported through the bool
        /// result.
        /// </summary>
        bool TryDeleteContentFile(in Guid id, in string voiceMailFileName);
    }
}
