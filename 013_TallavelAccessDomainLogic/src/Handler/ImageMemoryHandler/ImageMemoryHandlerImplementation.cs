/*
 * Keeps a UI-bound list of image memory records in step with a server table reached through the
 * websocket image memory service, and passes user actions (trigger creation, delete, download,
 * save to disk) on to that service. Setup runs as a chain: an initialization message subscribes to
 * the table, the subscribe response requests the records, and the retrieved records are merged
 * into the list on the dispatcher before VerifyHandlerInitialization is called. Later table
 * updates add or remove single entries. Delete and download requests are tracked in concurrent
 * dictionaries, keyed by request id and by file name, so the asynchronous responses can find the
 * view models they concern.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Timers;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.ImageMemoryService;
using FileDownloadCompletedEventArgs = Tallavel.Access.WebSocketModule.Services.Common.FileDownloadCompletedEventArgs;

namespace Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler
{
   internal sealed class ImageMemoryHandlerImplementation : MessageEnabledBaseHandler, IImageMemoryHandler
   {
      public event EventHandler ImageMemoryCreated;
      public event EventHandler ImageDownloadCompleted;
      public event EventHandler ImageMemoryRecordListUpdated;

      /// <summary>
      /// Changed under imageMemoryRecordListBolt_; the full merge and the per-record table updates
      /// both apply their changes on the Dispatcher thread.
      /// </summary>
      public ObservableCollection<ImageMemoryViewModel> ImageMemoryRecordList { get; } = new ObservableCollection<ImageMemoryViewModel>();
      public override string DisplayName => "IImageMemoryHandler";

      public ImageMemoryHandlerImplementation(ILogger logger,
                                              Dispatcher dispatcher,
                                              SessionData sessionData,
                                              SharedData sharedData,
                                              AppCommons appCommons,
                                              IWebSocketUserAgent webSocketUserAgent,
                                              IMessageManager messageManager)
         : base( logger, dispatcher, sessionData, sharedData, appCommons, messageManager )
      {
         // The service handlers run on whatever thread the service raises its events on, which is
         // why list changes are routed through Dispatcher further down.
         imageMemoryService_ = webSocketUserAgent.ImageMemoryService;
         imageMemoryService_.ImageMemoryCreationTriggered += ImageMemoryService__ImageMemoryCreationTriggered;

         // The interval is 5000 ms. The timer starts when the service confirms a creation request,
         // stops itself on its first tick and then raises ImageMemoryCreated. Subscribers
         // therefore hear of a success about five seconds after the confirmation, on a thread pool
         // thread.
         imageMemoryCreationTimer_.Interval = 5000;
         imageMemoryCreationTimer_.Elapsed += ImageMemoryCreationTimer__Elapsed;

         imageMemoryService_.TableUpdateReceived += ImageMemoryService_TableUpdateReceived;
         imageMemoryService_.SubscribeRequestResponseReceived += ImageMemoryService_SubscribeRequestResponseReceived;
         imageMemoryService_.RecordDeleteResponseReceived += ImageMemoryService_RecordDeleteResponseReceived;
         imageMemoryService_.TableRecordsRetrieved += ImageMemoryService_TableRecordsRetrieved;
         imageMemoryService_.ContentDownloadCompleted += ImageMemoryService_ContentDownloadCompleted;

         // This message is where the subscribe, retrieve and merge chain begins.
         messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>( this, DomainLogicHandlerInitializationRequestedMessageReceived );
      }

      /// <summary>
      /// Ok only means the request was sent; the outcome arrives later through
      /// ImageMemoryService__ImageMemoryCreationTriggered.
      /// </summary>
      public Result TriggerImageMemory( string cameraEntity )
      {
         if ( string.IsNullOrEmpty( cameraEntity ) )
         {
            Logger.Warn( "Unable to request ImageMemory, parameter [{0}] was empty", nameof( cameraEntity ) );
            return Result.Fail( "Unable to request ImageMemory, parameter [cameraEntity] was empty" );
         }
            
         // ImageMemoryCreated is raised here on failure, as it is for a failed creation response,
         // so the event marks the end of an attempt rather than a success.
         if ( !imageMemoryService_.TriggerImageMemoryCreation( cameraEntity ) )
         {
            OnImageMemoryCreated();
            return Result.Fail( "Unknown error encountered, unable to create ImageMemory" );
         }

         return Result.Ok();
      }

      /// <summary>
      /// A Guid.Empty request id from the service means nothing was sent. The records themselves
      /// arrive later in ImageMemoryService_TableRecordsRetrieved.
      /// </summary>
      public Result RetrieveImageMemoryRecords()
      {
         Logger.Info( "Retrieving ImageMemoryRecords from server" );
         var requestId = imageMemoryService_.RetrieveTableRecords();

         if ( Equals( requestId, Guid.Empty ) )
         {
            Logger.Warn( "Failed to retrieve ImageMemoryRecords." );
            return Result.Fail( "Unable to retrieve ImageMemoryRecords" );
         }

         Logger.Debug( "Retrieving ImageMemoryRecords list, request [{0}]", requestId );
         return Result.Ok();
      }

      public Result RemoveImageMemoryRecords( in ReadOnlyCollection<ImageMemoryViewModel> recordsToDelete )
      {
         if ( !recordsToDelete.Any() )
         {
            return Result.Fail( "Cannot remove empty record list." );
         }

         Logger.Info( "Removing [{0}] ImageMemoryRecords", recordsToDelete.Count );

         // The ids are copied into an array, so the request holds a fixed snapshot of the ids.
         IReadOnlyCollection<Guid> idsToDelete = recordsToDelete.Select( x => x.Id ).ToArray();
         var requestId = imageMemoryService_.DeleteRecords( in idsToDelete );

         if ( Equals( requestId, Guid.Empty ) )
         {
            Logger.Warn( "Failed to remove ImageMemoryRecords." );
            return Result.Fail( "Unable to remove ImageMemoryRecords" );
         }

         // Records are flagged only after the service accepts the request. A failed delete
         // response clears the flag again. On success it stays set until a Delete table update or
         // the next full retrieval drops the entry.
         foreach ( var record in recordsToDelete )
         {
            record.IsMarkedForDeletion = true;
         }

         // The key is the request id, which the delete response carries so the same view models
         // can be found again.
         deleteImageMemoryViewModelTracker_.TryAdd( requestId, recordsToDelete );

         Logger.Debug( "Removing ImageMemoryRecords from database, request [{0}]", requestId );
         return Result.Ok();
      }

      /// <summary>
      /// Reads content the service already holds for the record's id and file name. It works only
      /// after a download has completed, which is how ImageMemoryService_ContentDownloadCompleted
      /// uses it.
      /// </summary>
      public Result<MemoryStream> GetImageMemoryContent( in ImageMemoryViewModel viewModel )
      {
         if ( viewModel == null )
         {
            return Result.Fail<MemoryStream>( "Parameter viewModel was null" );
         }

         if ( string.IsNullOrEmpty( viewModel.FileName ) )
         {
            return Result.Fail<MemoryStream>( "Property FileName was empty." );
         }

         if ( imageMemoryService_.TryGetContent( viewModel.Id, viewModel.FileName, out var retrievedStream ) )
         {
            return Result.Ok( retrievedStream );
         }

         return Result.Fail<MemoryStream>( "The requested stream could not be loaded" );
      }

      public Result DownloadImageMemory( ImageMemoryViewModel recordToDownload, bool force )
      {
         if ( recordToDownload == null )
         {
            return Result.Fail<MemoryStream>( "Parameter recordToDownload was null" );
         }

         if ( string.IsNullOrEmpty( recordToDownload.FileName ) )
         {
            return Result.Fail<MemoryStream>( "Property FileName was empty." );
         }

         // With force, the stored file is deleted and Image cleared first, so the view shows no
         // old picture while the new download runs.
         if ( force )
         {
            if ( imageMemoryService_.TryDeleteContentFile( recordToDownload.Id, recordToDownload.FileName ) )
            {
               recordToDownload.Image = null;
            }
         }
            
         // The key is FileName, and the completion event is looked up by its FileId, so the two
         // must match. If a download for the same file is already tracked, the first view model
         // stays registered.
         if ( !downloadTrackerDictionary_.ContainsKey( recordToDownload.FileName ) )
         {
            downloadTrackerDictionary_.TryAdd( recordToDownload.FileName, recordToDownload );
         }

         // The request is sent even when the file is already tracked. For two calls, both
         // downloads run, but only the first completion finds the tracker entry; the second logs a
         // warning and changes nothing.
         imageMemoryService_.DownloadContent( recordToDownload.Id, recordToDownload.FileName );
         return Result.Ok();
      }

      /// <summary>
      /// Writes only bytes already held in Image, so the record must have been downloaded first.
      /// </summary>
      public Result SaveImageViewModelAs( in ImageMemoryViewModel imageMemoryViewModel, in string filePath )
      {
         if ( imageMemoryViewModel == null )
         {
            return Result.Fail( "Parameter [imageMemoryViewModel] was empty" );
         }

         if ( imageMemoryViewModel.Image == null || !imageMemoryViewModel.Image.Any() )
         {
            return Result.Fail( "Image property did not contain any data." );
         }

         if ( string.IsNullOrEmpty( filePath ) )
         {
            return Result.Fail( "Parameter [{0}] did not co" );
         }

         // The listed exception types from File.WriteAllBytes become failed Results carrying the
         // exception message; any other exception type, such as ArgumentException for a malformed
         // path, propagates.
         try
         {
            File.WriteAllBytes( filePath, imageMemoryViewModel.Image );
         }
         catch ( PathTooLongException e )
         {
            return Result.Fail( e.Message );
         }
         catch ( DirectoryNotFoundException e )
         {
            return Result.Fail( e.Message );
         }
         catch ( IOException e )
         {
            return Result.Fail( e.Message );
         }
         catch ( UnauthorizedAccessException e )
         {
            return Result.Fail( e.Message );
         }
         catch ( NotSupportedException e )
         {
            return Result.Fail( e.Message );
         }
         catch ( SecurityException e )
         {
            return Result.Fail( e.Message );
         }

         return Result.Ok();
      }

      /// <summary>
      /// These explicit interface members forward to the public methods of the same signatures.
      /// </summary>
      Result IImageMemoryHandler.RemoveImageMemoryRecords( in ReadOnlyCollection<ImageMemoryViewModel> recordsToDelete ) => RemoveImageMemoryRecords( in recordsToDelete );

      Result<MemoryStream> IImageMemoryHandler.GetImageMemoryContent( in ImageMemoryViewModel viewModel ) => GetImageMemoryContent( in viewModel );

      Result IImageMemoryHandler.SaveImageViewModelAs( in ImageMemoryViewModel imageMemoryViewModel, in string filePath ) => SaveImageViewModelAs( in imageMemoryViewModel, in filePath );

      /// <summary>
      /// The list is emptied here; it fills again only after the initialization message has driven
      /// the subscribe and retrieve chain.
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();

         lock ( imageMemoryRecordListBolt_ )
         {
            ImageMemoryRecordList.Clear();
         }
      }

      public override void CleanUp()
      {
         lock ( imageMemoryRecordListBolt_ )
         {
            ImageMemoryRecordList.Clear();
         }
      }

      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }

      /// <summary>
      /// isDisposed_ makes every call after the first do nothing.
      /// </summary>
      private void Dispose( bool dispose )
      {
         if ( isDisposed_ )
         {
            return;
         }

         if ( dispose )
         {
            if ( imageMemoryService_ != null )
            {
               imageMemoryService_.TableUpdateReceived -= ImageMemoryService_TableUpdateReceived;
               imageMemoryService_.SubscribeRequestResponseReceived -= ImageMemoryService_SubscribeRequestResponseReceived;
               imageMemoryService_.RecordDeleteResponseReceived -= ImageMemoryService_RecordDeleteResponseReceived;
               imageMemoryService_.TableRecordsRetrieved -= ImageMemoryService_TableRecordsRetrieved;
               imageMemoryService_.ContentDownloadCompleted -= ImageMemoryService_ContentDownloadCompleted;
            }

            if ( imageMemoryCreationTimer_ != null )
            {
               imageMemoryCreationTimer_.Stop();
               imageMemoryCreationTimer_.Elapsed -= ImageMemoryCreationTimer__Elapsed;
            }
         }

         isDisposed_ = true;
      }

      private void OnImageMemoryCreated()
      {
         Logger.Trace( "Invoking [{0}] event", nameof( ImageMemoryCreated ) );
         ImageMemoryCreated?.Invoke( this, EventArgs.Empty );
      }

      private void OnImageDownloadCompleted()
      {
         Logger.Trace( "Invoking [{0}] event", nameof( ImageDownloadCompleted ) );
         ImageDownloadCompleted?.Invoke( this, EventArgs.Empty );
      }

      private void OnImageMemoryRecordListUpdated()
      {
         Logger.Trace( "Invoking [{0}] event", nameof( ImageMemoryRecordListUpdated ) );
         ImageMemoryRecordListUpdated?.Invoke( this, EventArgs.Empty );
      }

      private void ImageMemoryService_TableRecordsRetrieved( object sender, ItemListRetrievedEventArgs<ImageMemoryRecord> e )
      {
         // On failure the list stays as it was, but VerifyHandlerInitialization is still called,
         // just as after a successful merge.
         if ( e.HasFailed )
         {
            VerifyHandlerInitialization( InitializedHandler.ImageMemoryHandler );
            return;
         }

         var receivedItemsDictionary = e.RetrievedItems.SafeToDictionary( x => x.Id, x => x );

         // Diffs by Id instead of rebuilding the list. Example: list {A,B}, server {B,C} removes A
         // and adds C, while B keeps its downloaded Image and deletion flag.
         void OnItemListUpdated( IReadOnlyDictionary<Guid, ImageMemoryRecord> retrievedItemsDictionary )
         {
               lock ( imageMemoryRecordListBolt_ )
               {
                  var currentImageMemoryViewModelsDictionary = ImageMemoryRecordList.SafeToDictionary( x => x.Id, x => x );

                  var recordsToDelete = currentImageMemoryViewModelsDictionary.Keys.Except( retrievedItemsDictionary.Keys ).ToArray();
                  var recordsToAdd = retrievedItemsDictionary.Keys.Except( currentImageMemoryViewModelsDictionary.Keys ).ToArray();

                  foreach ( var guid in recordsToDelete )
                  {
                     if ( currentImageMemoryViewModelsDictionary.ContainsKey( guid ) )
                     {
                        // ObservableCollection.Remove matches through ImageMemoryViewModel.Equals,
                        // which compares Id only.
                        ImageMemoryRecordList.Remove( currentImageMemoryViewModelsDictionary[guid] );
                     }
                  }

                  foreach ( var id in recordsToAdd )
                  {
                     var viewModel = new ImageMemoryViewModel( retrievedItemsDictionary[id] );
                     ImageMemoryRecordList.Add( viewModel );
                  }

                  VerifyHandlerInitialization( InitializedHandler.ImageMemoryHandler );
               }
         }

         // ObservableCollection changes must happen on the Dispatcher thread. The merge runs at
         // once when already on it and is queued otherwise, in which case the lock is taken inside
         // the queued call.
         if ( Dispatcher.CheckAccess() )
         {
            OnItemListUpdated( receivedItemsDictionary );
         }
         else
         {
            Dispatcher.InvokeAsync( () => OnItemListUpdated( receivedItemsDictionary ) );
         }
      }

      private void ImageMemoryService_RecordDeleteResponseReceived( object sender, RequestResponseEventArgs e )
      {
         Logger.Debug( "Removing ImageMemoryRecord request [{0}] has {1}", e.RequestId, e.HasFailed ? "failed" : "succeeded" );

         if ( !deleteImageMemoryViewModelTracker_.TryRemove( e.RequestId, out var removedItemsList ) )
         {
            return;
         }

         if ( e.HasFailed )
         {
            foreach ( var item in removedItemsList )
            {
               item.IsMarkedForDeletion = false;
            }
         }
      }

      private void ImageMemoryService_SubscribeRequestResponseReceived( object sender, RequestResponseEventArgs e )
      {
         // The response is logged whether or not it failed; retrieval is attempted either way.
         Logger.Info( "ImageMemoryRecord table subscription response with id [{0}] received has {1}.", e.RequestId, e.HasFailed ? "failed" : "succeeded" );

         var subscribeResult = RetrieveImageMemoryRecords();

         // When the first request succeeds, a second RetrieveTableRecords request follows. The
         // merge only adds ids that are not yet present, so a repeated response adds no
         // duplicates.
         if ( subscribeResult.IsSuccess )
         {
            var requestId = imageMemoryService_.RetrieveTableRecords();
            Logger.Trace( "Loading content of 'ImageMemoryList', request [{0}]", requestId );
         }
         else
         {
            Logger.Warn( subscribeResult.Error );
            VerifyHandlerInitialization( InitializedHandler.ImageMemoryHandler );
         }
      }

      private void ImageMemoryService_TableUpdateReceived( object sender, TableRecordUpdateReceivedEventArgs<ImageMemoryRecord> e )
      {
         Logger.Debug( "ImageMemoryRecord table update [{0}] received, id [{1}]", e.UpdateType, e.Value.Id );

         // The lock covers only the queueing of InvokeAsync; the list change itself runs later on
         // the Dispatcher thread without it.
         lock ( imageMemoryRecordListBolt_ )
         {
            Dispatcher.InvokeAsync( () =>
                                    {
                                       // Create adds without checking for an existing Id. Delete
                                       // ignores ids that are not in the list. Any other update
                                       // type changes nothing, but ImageMemoryRecordListUpdated is
                                       // still raised.
                                       if ( e.UpdateType == RecordUpdateType.Create )
                                       {
                                          var addData = new ImageMemoryViewModel( e.Value );
                                          ImageMemoryRecordList.Add( addData );
                                       }
                                       else if ( e.UpdateType == RecordUpdateType.Delete )
                                       {
                                          var removeData = ImageMemoryRecordList.FirstOrDefault( x => x.Id == e.Value.Id );
                                          if ( removeData != null )
                                          {
                                             ImageMemoryRecordList.Remove( removeData );
                                          }
                                       }

                                       OnImageMemoryRecordListUpdated();
                                    } );
         }
      }

      private void ImageMemoryService_ContentDownloadCompleted( object sender, FileDownloadCompletedEventArgs e )
      {
         // The tracker entry is removed before the failure check, so a failed download leaves
         // nothing tracked and a new DownloadImageMemory call registers the view model again.
         if ( !downloadTrackerDictionary_.TryRemove( e.FileId, out var imageMemoryViewModel ) )
         {
            Logger.Warn( "FiledId [{0}] was not in the tracked download list.", e.FileId );
            return;
         }

         if ( e.HasFailed )
         {
            Logger.Warn( "FiledId [{0}] download has failed.", e.FileId );
            return;
         }

         Logger.Debug( "FiledId [{0}] download completed, loading image.", e.FileId );
         var loadImageResult = GetImageMemoryContent( in imageMemoryViewModel );

         if ( loadImageResult.IsSuccess )
         {
            // ToArray copies the stream's whole contents into the byte array that is bound to the
            // view.
            imageMemoryViewModel.Image = loadImageResult.Value.ToArray();
         }

         // Raised even when the image could not be loaded, but not for failed or untracked
         // downloads.
         OnImageDownloadCompleted();
      }

      private void ImageMemoryCreationTimer__Elapsed( object sender, EventArgs e )
      {
         imageMemoryCreationTimer_.Stop();
         OnImageMemoryCreated();
      }

      /// <summary>
      /// A confirmed creation is reported only when the timer fires, while a failed one is reported
      /// immediately.
      /// </summary>
      private void ImageMemoryService__ImageMemoryCreationTriggered( object sender, RequestResponseEventArgs e )
      {
         if ( !e.HasFailed )
         {
            imageMemoryCreationTimer_.Start();
         }
         else
         {
            OnImageMemoryCreated();
         }
      }

      private void DomainLogicHandlerInitializationRequestedMessageReceived( DomainLogicHandlerInitializationRequestedMessage message )
      {
         // Messages aimed at other handlers are ignored, so each handler starts its own
         // subscription only once it is addressed.
         if ( message.Target != InitializedHandler.ImageMemoryHandler )
         {
            return;
         }

         var requestId = imageMemoryService_.SubscribeTable();
         Logger.Trace( "Subscribing to 'ImageMemoryList', request [{0}]", requestId );
      }

      /// <summary>
      /// The field is static, so every instance of this handler shares one lock.
      /// </summary>
      private static readonly object imageMemoryRecordListBolt_ = new object();

      private readonly Timer imageMemoryCreationTimer_ = new Timer();

      /// <summary>
      /// Maps a file name to the view model waiting for that download. Entries are added by
      /// DownloadImageMemory and removed by ImageMemoryService_ContentDownloadCompleted.
      /// </summary>
      private readonly ConcurrentDictionary<string, ImageMemoryViewModel> downloadTrackerDictionary_ = new ConcurrentDictionary<string, ImageMemoryViewModel>();

      /// <summary>
      /// Maps a delete request id to the view models flagged by that request, until the delete
      /// response arrives.
      /// </summary>
      private readonly ConcurrentDictionary<Guid, ReadOnlyCollection<ImageMemoryViewModel>> deleteImageMemoryViewModelTracker_ =
         new ConcurrentDictionary<Guid, ReadOnlyCollection<ImageMemoryViewModel>>();

      private readonly IImageMemoryService imageMemoryService_;
      private bool isDisposed_; // To detect redundant calls
   }
}
