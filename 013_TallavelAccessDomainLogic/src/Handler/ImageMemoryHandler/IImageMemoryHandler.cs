using System;
using System.Collections.ObjectModel;
using System.IO;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler
{
    /// <summary>
    /// The image memory (snapshots of door cameras, server table "grabPic"): taking, listing,
    /// downloading, saving and deleting images.
    /// </summary>
    public interface IImageMemoryHandler
    {
        event EventHandler ImageMemoryCreated;

        event EventHandler ImageDownloadCompleted;

        event EventHandler ImageMemoryRecordListUpdated;

        ObservableCollection<ImageMemoryViewModel> ImageMemoryRecordList { get; }

        /// <summary>
        /// Asks the server to take a snapshot of the camera.
        /// </summary>
        Result TriggerImageMemory(string cameraEntity);

        Result RetrieveImageMemoryRecords();

        Result RemoveImageMemoryRecords(in ReadOnlyCollection<ImageMemoryViewModel> recordsToDelete);

        Result<MemoryStream> GetImageMemoryContent(in ImageMemoryViewModel viewModel);

        Result DownloadImageMemory(ImageMemoryViewModel recordToDownload, bool force = false);

        Result SaveImageViewModelAs(in ImageMemoryViewModel imageMemoryViewModel, in string filePath);
    }
}
