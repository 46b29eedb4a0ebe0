using System;
using System.Collections.ObjectModel;
using System.IO;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler
{
    /// <summary>
    /// The user's voice mails (server table "voicemail"): listing, download of the message
    /// content, deletion and which messages the user has heard.
    /// </summary>
    public interface IVoiceMailRecordHandler
    {
        event EventHandler VoiceMailRecordDownloadCompleted;

        ObservableCollection<VoiceMailRecordViewModel> VoiceMailRecordList { get; }

        Result RetrieveVoiceMailRecords();

        Result RemoveVoiceMailRecords(in ReadOnlyCollection<VoiceMailRecordViewModel> recordsToDelete);

        /// <summary>
        /// Marks every message as heard.
        /// </summary>
        Result AcknowledgeVoiceMailRecords();

        Result<MemoryStream> GetVoiceMailContent(in VoiceMailRecordViewModel viewModel);

        Result DownloadVoiceMail(VoiceMailRecordViewModel recordToDownload, bool force);
    }
}
