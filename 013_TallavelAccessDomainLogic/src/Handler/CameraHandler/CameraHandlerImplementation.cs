/*
 * Keeps a shared observable list of camera view models in step with the camera list a video
 * service delivers, and builds filtered, sorted copies of that list for several views. When an
 * initialization message targets this handler, it subscribes to the camera list. The service then
 * raises a full-list event, which is reconciled by key into removals, additions and updates, and
 * later single-camera update events. Favorite flags are read and written through a favorites
 * storage service, and per-camera ordering metadata through a camera data storage service that is
 * initialized when the first list arrives. A static lock object serializes the handler's own
 * access to Cameras, and disposal unhooks the three video service events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

using Ninject.Extensions.Logging;

using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.CameraDataStorageService;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.CameraHandler
{
    /// <summary>
    /// Owns the Cameras collection. The video service event handlers write to it, and the filter
    /// methods copy from it into caller-supplied lists.
    /// </summary>
    internal sealed class CameraHandlerImplementation : MessageEnabledBaseHandler, ICameraHandler
    {
        #region Private Members

        private readonly IVideoService videoService_;
        private readonly IFavoritesStorageService favoritesStorageService_;
        private readonly ICameraDataStorageService cameraDataStorageService_;
        /// <summary>
        /// Static, so the lock is shared by every instance of this handler, not just this one.
        /// Every method here that reads or changes Cameras takes it first. The private helpers it
        /// calls assume the caller already holds it.
        /// </summary>
        private static readonly object cameraListBolt_ = new object();

        /// <summary>
        /// Set once by Dispose so that repeated Dispose calls do not unsubscribe the events a
        /// second time.
        /// </summary>
        private bool isDisposed_;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// The video service events are hooked here, but no camera list is requested yet. The
        /// request is only sent when a matching initialization message arrives through the message
        /// manager.
        /// </summary>
        public CameraHandlerImplementation(
            ILogger logger,
            IBusinessLogicServiceFactory businessLogicServiceFactory,
            WebSocketModule.IWebSocketUserAgent webSocketUserAgent,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            IMessageManager messageManager) : base(
                logger,
                dispatcher,
                sessionData,
                sharedData,
                appCommons,
                messageManager)
        {
            favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
            cameraDataStorageService_ = businessLogicServiceFactory.CreateCameraDataStorageService();
            videoService_ = webSocketUserAgent.VideoService;

            videoService_.CameraListUpdateReceived += VideoService_CameraListUpdateReceived;
            videoService_.CameraListRetrieved += VideoService_CameraListRetrieved;
            videoService_.SubscribeRequestResponseReceived += VideoService_SubscribeRequestResponseReceived;

            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(
                this,
                DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        #endregion

        #region Properties Region

        /// <summary>
        ///     The list that stores all cameras
        /// </summary>
        public ObservableCollection<CameraViewModel> Cameras { get; } = new ObservableCollection<CameraViewModel>();

        /// <summary>
        ///     The sub-handlers display name
        /// </summary>
        public override string DisplayName => "ICameraHandler";

        #endregion

        #region Methods Region

        /// <summary>
        /// Clears the view model's favorite flag only when storage reports success, so the flag
        /// never disagrees with a rejected storage call. The storage result is returned unchanged.
        /// </summary>
        public Result RemoveFromFavorites(CameraViewModel viewModel)
        {
            Result result = favoritesStorageService_.RemoveFromFavorites(viewModel.Key);

            if (result.IsSuccess)
            {
                viewModel.IsFavorite = false;
            }

            return result;
        }

        /// <summary>
        /// Mirror of RemoveFromFavorites. The flag is set only after the storage service accepts
        /// the key.
        /// </summary>
        public Result AddToFavorites(CameraViewModel viewModel)
        {
            Result result = favoritesStorageService_.AddToFavorites(viewModel.Key);

            if (result.IsSuccess)
            {
                viewModel.IsFavorite = true;
            }

            return result;
        }

        /// <summary>
        /// Routes to one of four filters, each of which edits cameraList in place. An enum value
        /// outside the four cases throws instead of returning a failed Result.
        /// </summary>
        public Result FilterCameraList(CameraListFilter filter, ObservableCollection<CameraViewModel> cameraList)
        {
            switch (filter)
            {
                case CameraListFilter.Settings:
                    return SettingsFilterCameraList(cameraList);
                case CameraListFilter.ActiveCameraArea:
                    return ActiveCameraAreaFilterCameraList(cameraList);
                case CameraListFilter.CameraObservation:
                    return ObservationFilterCameraList(cameraList);
                case CameraListFilter.CameraScan:
                    return CameraScanFilterCameraList(cameraList);
                default:
                    throw new ArgumentOutOfRangeException(nameof(filter), filter, null);
            }
        }

        /// <summary>
        /// Writes metadata only for cameras whose CameraData is flagged UpdateRequired. The
        /// selection is copied to an array under the lock before any storage call is made.
        /// </summary>
        public Result StoreCameraData()
        {
            lock (cameraListBolt_)
            {
                // Only consider cameras marked for an update
                var updateCameras = Cameras.Where(x => x.CameraData.UpdateRequired).ToArray();
                Logger.Debug("[{0}] cameras need to update their meta data", updateCameras.Length);

                foreach (var currentCamera in updateCameras)
                {
                    try
                    {
                        // A false return is logged as a warning and an exception is logged as an
                        // error. Either way the loop continues with the next camera, and the
                        // method still returns Ok.
                        if (!cameraDataStorageService_.TryUpdateCameraDataItem(currentCamera.CameraData))
                        {
                            Logger.Warn("Encountered a problem while updating meta data of camera [{0}]", currentCamera.Key);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc, "Encountered an error while updating meta data of camera [{0}]", currentCamera.Key);
                    }
                }
            }

            return Result.Ok();
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            // The base initialization runs before the list is emptied. Cameras is refilled only by
            // a later camera list event.
            base.Initialize();

            lock (cameraListBolt_)
            {
                Cameras.Clear();
            }
        }

        /// <inheritdoc />
        public override void CleanUp()
        {
            // Empties the list and cleans up the camera data storage service. The favorites
            // storage service is not cleaned here.
            base.CleanUp();

            lock (cameraListBolt_)
            {
                Cameras.Clear();
            }

            cameraDataStorageService_.CleanUp();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag decides whether the event handlers are detached. isDisposed_ is set
        /// in both cases, so a later call returns immediately.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            if (dispose && videoService_ != null)
            {
                videoService_.CameraListUpdateReceived -= VideoService_CameraListUpdateReceived;
                videoService_.CameraListRetrieved -= VideoService_CameraListRetrieved;
                videoService_.SubscribeRequestResponseReceived -= VideoService_SubscribeRequestResponseReceived;
            }

            isDisposed_ = true;
        }

        #endregion

        #region Event Handling Methods Region

        /// <summary>
        /// Runs on the thread that raises the event, under the list lock. A removal goes straight
        /// to RemoveCameraViewModel. Any other update type becomes an update or an add, depending
        /// on whether the key is already present.
        /// </summary>
        private void VideoService_CameraListUpdateReceived(object sender, CameraListUpdateReceivedEventArgs e)
        {
            lock (cameraListBolt_)
            {
                Logger.Debug("CameraListUpdate [{0}] received for camera [{1}]", e.UpdateType, e.Camera);
                if (e.UpdateType == CameraListUpdateType.CameraRemoved)
                {
                    RemoveCameraViewModel(new[] { e.Camera.EntityId });
                }
                else
                {
                    // The single camera is wrapped in a one-element key array and dictionary so
                    // that the batch helpers can be reused unchanged.
                    if (Cameras.FirstOrDefault(x =>  x.Key == e.Camera.EntityId) != null)
                    {
                        UpdateCameraViewModel(new[] { e.Camera.EntityId }, new Dictionary<string, VideoCamera> { { e.Camera.EntityId, e.Camera } });
                    }
                    else
                    {
                        AddCameraViewModel(new[] { e.Camera.EntityId }, new Dictionary<string, VideoCamera> { { e.Camera.EntityId, e.Camera } });
                    }
                }
            }
        }

        /// <summary>
        /// Initializes camera data storage before any reconcile, because AddCameraViewModel reads
        /// stored items from it. A failed retrieval still reports the handler's initialization
        /// step, but it leaves Cameras untouched.
        /// </summary>
        private void VideoService_CameraListRetrieved(object sender, ItemListRetrievedEventArgs<VideoCamera> e)
        {
            if (!cameraDataStorageService_.IsInitialized)
            {
                cameraDataStorageService_.Initialize();
            }

            if (e.HasFailed)
            {
                VerifyHandlerInitialization(InitializedHandler.CameraHandler);
            }
            else
            {
                Logger.Info("List with [{0}] cameras received.", e.RetrievedItems.Count);
                var receivedItemsDictionary = e.RetrievedItems.SafeToDictionary(x => x.EntityId, x => x);

                // The reconcile runs directly when the call is already on the Dispatcher's thread.
                // Otherwise it is queued with InvokeAsync, so this handler returns before Cameras
                // changes, and the captured dictionary is applied later.
                if (Dispatcher.CheckAccess())
                {
                    UpdateCameraList(receivedItemsDictionary);
                }
                else
                {
                    Dispatcher.InvokeAsync(
                        () => UpdateCameraList(receivedItemsDictionary));
                }
            }

            // Turns the received list into three key sets against the current list. For example,
            // with current cameras {A,B} and received {B,C}, A is removed, C is added and B is
            // updated.
            void UpdateCameraList(IReadOnlyDictionary<string, VideoCamera> retrievedItemsDictionary)
            {
                lock (cameraListBolt_)
                {
                    var cameraDictionary = Cameras.SafeToDictionary(x => x.Key, x => x);
                    var keysForRemoval = cameraDictionary.Keys.Except(retrievedItemsDictionary.Keys).ToArray();
                    var keysForAdding = retrievedItemsDictionary.Keys.Except(cameraDictionary.Keys).ToArray();
                    var keysForUpdating = retrievedItemsDictionary.Keys.Intersect(cameraDictionary.Keys).ToArray();
                    
                    // Removals run first and updates run last. UpdateCameraViewModel builds its
                    // own dictionary from Cameras after the additions, so it sees the current
                    // contents.
                    RemoveCameraViewModel(keysForRemoval);
                    AddCameraViewModel(keysForAdding, retrievedItemsDictionary);
                    UpdateCameraViewModel(keysForUpdating, retrievedItemsDictionary);

                    VerifyHandlerInitialization(InitializedHandler.CameraHandler);
                }
            }
        }

        /// <summary>
        /// Reinitializes favorites storage on every subscribe response without looking at the
        /// response arguments.
        /// </summary>
        private void VideoService_SubscribeRequestResponseReceived(object sender, RequestResponseEventArgs e)
        {
            favoritesStorageService_.Initialize();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The caller must hold the list lock. ToDictionary throws if Cameras ever holds two
        /// entries with the same key. A key that is not present is only logged and skipped.
        /// </summary>
        private void RemoveCameraViewModel(IReadOnlyCollection<string> deletedCameraKeys)
        {
            Logger.Debug("Removing [{0}] cameras", deletedCameraKeys.Count);
            var cameraDictionary = Cameras.ToDictionary(x => x.Key, x => x);

            foreach (var deletedCameraKey in deletedCameraKeys)
            {
                if (!cameraDictionary.ContainsKey(deletedCameraKey))
                {
                    Logger.Warn("Camera [{0}] marked for removal but no longer in list.", deletedCameraKey);
                    continue;
                }

                Logger.Trace("Removing [{0}] camera", deletedCameraKey);
                var currentCamera = cameraDictionary[deletedCameraKey];

                Cameras.Remove(currentCamera);
                // A camera that was a favorite also loses its favorites entry, and the result of
                // that call is ignored. Its stored metadata item is deleted afterwards.
                if (currentCamera.IsFavorite)
                {
                    favoritesStorageService_.RemoveFromFavorites(currentCamera.Key);
                }

                if (!cameraDataStorageService_.TryDeleteCameraDataItem(currentCamera.CameraData))
                {
                    Logger.Warn(
                        "Could not delete CameraDataItem with id [{0}] of camera [{1}]",
                        currentCamera.CameraData.Id,
                        currentCamera.Key);
                }
            }
        }

        /// <summary>
        /// The caller must hold the list lock, and every key in addedCameraKeys must exist in
        /// receivedCameras, or the indexer throws. A key that is already present is skipped with a
        /// warning, so duplicate adds never create two view models.
        /// </summary>
        private void AddCameraViewModel(IReadOnlyCollection<string> addedCameraKeys, IReadOnlyDictionary<string, VideoCamera> receivedCameras)
        {
            Logger.Debug("Adding [{0}] cameras", addedCameraKeys.Count);
            foreach (string addedCameraKey in addedCameraKeys)
            {
                if (Cameras.Any(x => x.Key == addedCameraKey))
                {
                    Logger.Warn("Camera [{0}] marked for adding but already in list.", addedCameraKey);
                    continue;
                }

                CameraViewModel cameraViewModel = new CameraViewModel(receivedCameras[addedCameraKey]);

                // If the favorites lookup fails, the view model keeps its default IsFavorite value
                // instead of failing the add.
                Result<bool> operationResult = favoritesStorageService_.CheckIsFavorite(addedCameraKey);
                if (operationResult.IsSuccess)
                {
                    cameraViewModel.IsFavorite = operationResult.Value;
                }

                Logger.Trace("Adding [{0}] camera", addedCameraKey);
                Cameras.Add(cameraViewModel);

                // Stored metadata is only consulted when live custom sort is on or the scan mode
                // is CustomList. With neither, the new view model keeps whatever values its
                // constructor set.
                if (SharedData.VideoSettings.UseCustomSortInLiveMode ||
                    SharedData.VideoSettings.ScanMode == ScanMode.CustomList)
                {
                    // A stored item restores the camera's metadata through Update. Without one,
                    // only the index groups whose custom sort setting is on are reset.
                    if (cameraDataStorageService_.TryGetCameraDataItem(addedCameraKey, out CameraDataItem dataItem))
                    {
                        cameraViewModel.Update(dataItem);
                    }
                    else
                    {
                        if (SharedData.VideoSettings.UseCustomSortInScanMode)
                        {
                            cameraViewModel.IsScanned = false;
                            // An index of -1 sorts ahead of all non-negative indices in
                            // SortCameraList. For example, indices 3, -1 and 0 come out in the
                            // order -1, 0, 3.
                            cameraViewModel.ScanIndex = -1;
                        }

                        if (SharedData.VideoSettings.UseCustomSortInLiveMode)
                        {
                            cameraViewModel.IsObserved = false;
                            cameraViewModel.ObserveIndex = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller must hold the list lock. Keys missing from either dictionary are logged and
        /// skipped rather than throwing.
        /// </summary>
        private void UpdateCameraViewModel(IReadOnlyCollection<string> updatedCameraKeys, IReadOnlyDictionary<string, VideoCamera> receivedDictionary)
        {
            Logger.Debug("Updating [{0}] cameras", updatedCameraKeys.Count);
            Dictionary<string, CameraViewModel> cameraDictionary = Cameras.ToDictionary(x => x.Key, x => x);

            foreach (string updatedCameraKey in updatedCameraKeys)
            {
                if (!cameraDictionary.ContainsKey(updatedCameraKey) || !receivedDictionary.ContainsKey(updatedCameraKey))
                {
                    Logger.Warn(
                        "Camera [{0}] marked for updating but not found in one or both lists.",
                        updatedCameraKey);
                    continue;
                }

                CameraViewModel currentViewModel = cameraDictionary[updatedCameraKey];
                VideoCamera receivedCamera = receivedDictionary[updatedCameraKey];

                // Change detection relies only on the hash codes of the received camera and the
                // wrapped camera. When the two hash codes match, the view model is not updated.
                if (receivedCamera.GetHashCode() != currentViewModel.WrappedCamera.GetHashCode())
                {
                    Logger.Debug("HashCode differs, executing update for [{0}]", updatedCameraKey);
                    currentViewModel.Update(receivedCamera);
                }
                else
                {
                    Logger.Trace("No difference in HashCode for [{0}] detected", updatedCameraKey);
                }
            }
        }

        /// <summary>
        /// The Settings filter excludes temporary cameras and the session's porter's desk camera.
        /// It edits cameraList in place, and it is the only filter that does not call
        /// SortCameraList afterwards. Entries that stay keep their positions, and new entries are
        /// appended at the end.
        /// </summary>
        private Result SettingsFilterCameraList(ObservableCollection<CameraViewModel> cameraList)
        {
            lock (cameraListBolt_)
            {
                // Get CameraViewModel dictionary to filter against
                Dictionary<string, CameraViewModel> filterDictionary = Cameras
                    .Where(x => !x.IsTemporary &&
                                x.Key != SessionData.PortersDeskCamera)
                    .OrderBy(x => x.DisplayName)
                    .ToDictionary(x => x.Key, x => x);

                // Get current dictionary of cameralist property
                Dictionary<string, CameraViewModel> collectedItemsDictionary = cameraList.ToDictionary(x => x.Key, x => x);

                // Remove outdated cameras
                string[] removeKeys = collectedItemsDictionary.Keys.Except(filterDictionary.Keys).ToArray();
                // Edits the caller's collection item by item, so observers get individual remove
                // and add notifications instead of a replaced list. For example, a list {A,B}
                // filtered against {B,C} loses A and gains C, ending as {B,C}.
                foreach (string removeKey in removeKeys)
                {
                    if (collectedItemsDictionary.ContainsKey(removeKey))
                    {
                        CameraViewModel removeCamera = collectedItemsDictionary[removeKey];
                        cameraList.Remove(removeCamera);
                    }
                }

                // Add new cameras
                string[] addKeys = filterDictionary.Keys.Except(collectedItemsDictionary.Keys).ToArray();
                foreach (string addKey in addKeys)
                {
                    if (!collectedItemsDictionary.ContainsKey(addKey) && filterDictionary.ContainsKey(addKey))
                    {
                        cameraList.Add(filterDictionary[addKey]);
                    }
                }
            }

            return Result.Ok();
        }

        /// <summary>
        /// Same exclusions as the Settings filter. In addition, when the AscSettings flag
        /// ShowHomeFavoritesOnly is set, only favorites remain.
        /// </summary>
        private Result ActiveCameraAreaFilterCameraList(ObservableCollection<CameraViewModel> cameraList)
        {
            lock (cameraListBolt_)
            {
                // Get CameraViewModel dictionary to filter against
                IEnumerable<CameraViewModel> preFilteredItems = Cameras
                    .Where(x => !x.IsTemporary &&
                                x.Key != SessionData.PortersDeskCamera);

                // The filter is still a deferred query at this point. It is evaluated only when
                // filterDictionary is built below, inside the lock.
                IEnumerable<CameraViewModel> filteredItems = SharedData.AscSettings.ShowHomeFavoritesOnly
                    ? preFilteredItems.Where(x => x.IsFavorite)
                    : preFilteredItems;

                // Get current dictionary of cameralist property
                Dictionary<string, CameraViewModel> collectedItemsDictionary = cameraList
                    .ToDictionary(x => x.Key, x => x);

                // Get CameraViewModel dictionary to filter against
                Dictionary<string, CameraViewModel> filterDictionary = filteredItems
                    .OrderBy(x => x.DisplayName)
                    .ToDictionary(x => x.Key, x => x);

                // Remove outdated cameras
                string[] removeKeys = collectedItemsDictionary.Keys.Except(filterDictionary.Keys).ToArray();
                foreach (string removeKey in removeKeys)
                {
                    if (collectedItemsDictionary.ContainsKey(removeKey))
                    {
                        CameraViewModel removeCamera = collectedItemsDictionary[removeKey];
                        cameraList.Remove(removeCamera);
                    }
                }

                // Add new cameras
                string[] addKeys = filterDictionary.Keys.Except(collectedItemsDictionary.Keys).ToArray();
                foreach (string addKey in addKeys)
                {
                    if (!collectedItemsDictionary.ContainsKey(addKey) && filterDictionary.ContainsKey(addKey))
                    {
                        cameraList.Add(filterDictionary[addKey]);
                    }
                }
            }

            // Runs after the lock is released. It reorders only the caller's list, by DisplayName.
            SortCameraList(cameraList);

            return Result.Ok();
        }

        /// <summary>
        /// Applies the live-mode favorites setting on top of the common exclusions. The final order
        /// comes from SortCameraList, not from the dictionary.
        /// </summary>
        private Result ObservationFilterCameraList(ObservableCollection<CameraViewModel> cameraList)
        {
            lock (cameraListBolt_)
            {
                // Get CameraViewModel dictionary to filter against
                IEnumerable<CameraViewModel> preFilteredItems = Cameras
                    .Where(x => !x.IsTemporary &&
                                x.Key != SessionData.PortersDeskCamera);

                Dictionary<string, CameraViewModel> filterDictionary =
                    (SharedData.VideoSettings.LiveModeFavoritesOnly
                        ? preFilteredItems.Where(x => x.IsFavorite)
                        : preFilteredItems)
                    .ToDictionary(x => x.Key, x => x);

                // Get current dictionary of cameralist property
                Dictionary<string, CameraViewModel> collectedItemsDictionary = cameraList
                    .ToDictionary(x => x.Key, x => x);

                // Remove outdated cameras
                string[] removeKeys = collectedItemsDictionary.Keys.Except(filterDictionary.Keys).ToArray();
                foreach (string removeKey in removeKeys)
                {
                    if (collectedItemsDictionary.ContainsKey(removeKey))
                    {
                        CameraViewModel removeCamera = collectedItemsDictionary[removeKey];
                        cameraList.Remove(removeCamera);
                    }
                }

                // Add new cameras
                string[] addKeys = filterDictionary.Keys.Except(collectedItemsDictionary.Keys).ToArray();
                foreach (string addKey in addKeys)
                {
                    if (!collectedItemsDictionary.ContainsKey(addKey) && filterDictionary.ContainsKey(addKey))
                    {
                        cameraList.Add(filterDictionary[addKey]);
                    }
                }
            }

            // Uses ObserveIndex ordering when live custom sort is enabled, and DisplayName
            // ordering otherwise.
            SortCameraList(cameraList, 
                SharedData.VideoSettings.UseCustomSortInLiveMode
                    ? SortOrderType.LiveIndex
                    : SortOrderType.DisplayName);

            return Result.Ok();
        }

        /// <summary>
        /// ScanMode picks the source set: all eligible cameras, only favorites, or only cameras
        /// marked IsScanned.
        /// </summary>
        private Result CameraScanFilterCameraList(ObservableCollection<CameraViewModel> cameraList)
        {
            lock (cameraListBolt_)
            {
                Dictionary<string, CameraViewModel> filterDictionary;
                switch (SharedData.VideoSettings.ScanMode)
                {
                    case ScanMode.AllCameras:
                        filterDictionary = Cameras
                            .Where(x => !x.IsTemporary && x.Key != SessionData.PortersDeskCamera)
                            .ToDictionary(x => x.Key, x => x);
                        break;
                    case ScanMode.FavoritesOnly:
                        filterDictionary = Cameras
                            .Where(x => !x.IsTemporary && x.Key != SessionData.PortersDeskCamera && x.IsFavorite)
                            .ToDictionary(x => x.Key, x => x);
                        break;
                    case ScanMode.CustomList:
                        filterDictionary = Cameras
                            .Where(x => !x.IsTemporary && x.Key != SessionData.PortersDeskCamera && x.IsScanned)
                            .ToDictionary(x => x.Key, x => x);
                        break;
                    default:
                        // An unknown scan mode throws inside the lock. The lock statement still
                        // releases the lock as the exception leaves the block.
                        throw new ArgumentOutOfRangeException();
                }

                // Get current dictionary of cameralist property
                Dictionary<string, CameraViewModel> collectedItemsDictionary = cameraList
                    .ToDictionary(x => x.Key, x => x);

                // Remove outdated cameras
                string[] removeKeys = collectedItemsDictionary.Keys.Except(filterDictionary.Keys).ToArray();
                foreach (string removeKey in removeKeys)
                {
                    if (collectedItemsDictionary.ContainsKey(removeKey))
                    {
                        CameraViewModel removeCamera = collectedItemsDictionary[removeKey];
                        cameraList.Remove(removeCamera);
                    }
                }

                // Add new cameras
                string[] addKeys = filterDictionary.Keys.Except(collectedItemsDictionary.Keys).ToArray();
                foreach (string addKey in addKeys)
                {
                    if (!collectedItemsDictionary.ContainsKey(addKey) && filterDictionary.ContainsKey(addKey))
                    {
                        cameraList.Add(filterDictionary[addKey]);
                    }
                }
            }

            // Uses ScanIndex ordering when scan custom sort is enabled, and DisplayName ordering
            // otherwise.
            SortCameraList(cameraList,
                SharedData.VideoSettings.UseCustomSortInScanMode
                    ? SortOrderType.ScanIndex
                    : SortOrderType.DisplayName);

            return Result.Ok();
        }

        /// <summary>
        /// Messages aimed at other handlers are ignored. For this handler, the subscription request
        /// starts the flow that ends in VideoService_CameraListRetrieved.
        /// </summary>
        private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
        {
            if (message.Target != InitializedHandler.CameraHandler)
            {
                return;
            }

            Guid requestGuid = videoService_.SubscribeCameraList();
            Logger.Debug("Subscribing to 'CameraList', request [{0}]", requestGuid);
        }

        /// <summary>
        /// The sorted sequence is copied into a separate list before source is cleared. OrderBy is
        /// evaluated lazily, so running it after Clear would read an empty collection. OrderBy is
        /// stable, so cameras with equal indices keep their previous relative order.
        /// </summary>
        private void SortCameraList(ObservableCollection<CameraViewModel> source, SortOrderType sortOrderType = SortOrderType.DisplayName)
        {
            List<CameraViewModel> resultList = new List<CameraViewModel>();
            switch (sortOrderType)
            {
                case SortOrderType.LiveIndex:
                    resultList.AddRange(
                        source.OrderBy(x => x.ObserveIndex));
                    break;

                case SortOrderType.ScanIndex:
                    resultList.AddRange(
                        source.OrderBy(x => x.ScanIndex));
                    break;

                default:
                    resultList.AddRange(
                        source.OrderBy(x => x.DisplayName));
                    break;
            }

            source.Clear();
            foreach (CameraViewModel result in resultList)
            {
                source.Add(result);
            }
        }

        /// <summary>
        /// DisplayName is 0, which is also the default argument of SortCameraList.
        /// </summary>
        private enum SortOrderType
        {
            DisplayName = 0,
            LiveIndex,
            ScanIndex,
        }

        #endregion
    }
}
