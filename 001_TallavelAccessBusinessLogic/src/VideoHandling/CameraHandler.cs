/*
 * Keeps a per-system list of cameras and snapshot images up to date from several data-plugin
 * services and raises list-changed events with what was added, removed or updated. Init clears the
 * cached state, asks every access user for its camera list and blocks briefly until the first list
 * arrives. Each received camera or image list is diffed by key against the cached entries of the
 * same system. Later table and state-point events adjust the cache in place. StoreCameraInfo
 * writes the user-set camera settings to a repository, and AddCameraViewModel reads them back when
 * a camera first appears.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AutoMapper;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    /// <summary>
    /// Event handlers are attached in the constructor, so service events can update the
    /// dictionaries before Init is called and on whatever threads the services raise them.
    /// </summary>
    internal class CameraHandler : ICameraHandler, IDisposable
    {
        #region Private Fields

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IStatePointService statePointService;
        private readonly ISubscriptionHandler subscriptionHandler;
        private readonly ICameraInfoRepositoryService cameraInfoRepository;
        private readonly IVideoService videoService;
        private readonly IRecordsService recordsService;
        private readonly ITableSubscriptionService tableSubscriptionService;
        private readonly ISubscriptionService subscriptionService;
        private readonly IHandlerInteractivityService interactivityService;
        private readonly IMapper mapper;
        /// <summary>
        /// Cameras of every system share this dictionary, keyed by each view model's Key; the
        /// per-system diff filters it by SystemId.
        /// </summary>
        private readonly ConcurrentDictionary<string, CameraViewModel> currentCameraViewModels = new ConcurrentDictionary<string, CameraViewModel>();
        /// <summary>
        /// Cameras for which status and presence subscriptions were requested, keyed the same way
        /// as currentCameraViewModels, so a second add of the same key is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<string, CameraViewModel> observedCameraViewModels = new ConcurrentDictionary<string, CameraViewModel>();
        private readonly ConcurrentDictionary<string, SnapshotViewModel> currentSnapshotViewModels = new ConcurrentDictionary<string, SnapshotViewModel>();
        /// <summary>
        /// Reset by Init and set by the first camera list received after that, which lets Init wait
        /// for initial data.
        /// </summary>
        private readonly ManualResetEventSlim firstLoadWait = new ManualResetEventSlim();
        /// <summary>
        /// Guards Init so it runs once; only Reset clears it again.
        /// </summary>
        private bool isInitiated;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Obtains the services from the two factories and hooks their events. Dispose unhooks the
        /// same set of handlers.
        /// </summary>
        public CameraHandler(
            IBusinessHandlerFactory businessHandlerFactory,
            ICameraInfoRepositoryService cameraInfoRepository,
            IDataServiceFactory dataServiceFactory,
            IMapper mapper)
        {
            logger.Debug("Creating ICameraHandler instance.");
            this.cameraInfoRepository = cameraInfoRepository;
            this.mapper = mapper;
            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            statePointService = dataServiceFactory.CreateStatePointService();
            videoService = dataServiceFactory.CreateVideoService();
            recordsService = dataServiceFactory.CreateRecordsService();
            tableSubscriptionService = dataServiceFactory.CreateTableSubscriptionService();
            interactivityService = businessHandlerFactory.CreateHandlerInteractivityService();

            statePointService.CameraListReceived += StatePointService_CameraListReceived;
            videoService.SnapshotRequestSuccessful += VideoService_SnapshotRequestSuccessful;
            subscriptionService = dataServiceFactory.CreateSubscriptionService();
            subscriptionService.PresenceStatePointChanged += Service_PresenceStatePointChanged;
            subscriptionService.CameraStatePointChanged += SubscriptionService_CameraStatePointChanged;
            recordsService.GrabPicRecordsLoaded += RecordsService_GrabPicRecordsLoaded;
            tableSubscriptionService.GrabPicUpdated += TableSubscriptionService_GrabPicUpdated;
            tableSubscriptionService.ContactListUpdated += TableSubscriptionService_ContactListUpdated;
        }

        #endregion Public Constructors

        #region Public Events

        public event EventHandler<ListUpdatedEventArgs<CameraViewModel>> CameraListUpdated;

        public event EventHandler<ListUpdatedEventArgs<SnapshotViewModel>> SnapshotViewModelListUpdated;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Returns an array copy, so callers can enumerate it while event handlers keep changing
        /// the dictionary.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<CameraViewModel> CurrentCameras => currentCameraViewModels.Values.ToArray();

        public System.Collections.Generic.IReadOnlyCollection<SnapshotViewModel> CurrentSnapshots => currentSnapshotViewModels.Values.ToArray();

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Calling Init again does nothing until Reset has run.
        /// </summary>
        public void Init()
        {
            if (isInitiated)
            {
                return;
            }

            isInitiated = true;

            // Cleared before the lists are emptied and the loads requested, so only a list that
            // arrives for this load can release the wait below.
            firstLoadWait.Reset();

            // reset on initial load
            currentCameraViewModels.Clear();
            currentSnapshotViewModels.Clear();
            observedCameraViewModels.Clear();

            LoadCameras();

            // Waits at most 500 ms. If no list has arrived by then, Init still returns and the
            // cameras appear later through CameraListUpdated.
            firstLoadWait.Wait(500);
        }

        /// <summary>
        /// Subscribes to both the camera status address and the presence address of the camera. The
        /// updates arrive through CameraStatePointChanged and PresenceStatePointChanged.
        /// </summary>
        public void AddToObservedCameras(CameraViewModel addedCmv)
        {
            if (observedCameraViewModels.ContainsKey(addedCmv.Key))
            {
                logger.Debug("Camera already observed.");
                return;
            }

            logger.Debug("Adding subscription for observed camera '{0}'", addedCmv);
            // The ContainsKey check and TryAdd are two separate steps; TryAdd still refuses a key
            // that is already present.
            observedCameraViewModels.TryAdd(addedCmv.Key, addedCmv);
            subscriptionHandler.Subscribe(addedCmv.Address, SubscriptionType.CameraStatus);
            subscriptionHandler.Subscribe(addedCmv.PresenceAddress, SubscriptionType.Presence);
        }

        public void RemoveFromObservedCameras(CameraViewModel removedCmv)
        {
            if (!observedCameraViewModels.ContainsKey(removedCmv.Key))
            {
                logger.Debug("Camera is not in list of observed cameras.");
                return;
            }

            logger.Debug("Removing subscription for observed camera '{0}'", removedCmv);

            // A camera whose display name contains this text returns here. It stays in the
            // observed dictionary and keeps its status subscription.
            if (removedCmv.DisplayName.Contains("Kameradummy"))
            {
                return;
            }

            // Only the camera status subscription is released here. The presence subscription made
            // in AddToObservedCameras is not touched by this method.
            subscriptionHandler.Unsubscribe(removedCmv.Address, SubscriptionType.CameraStatus);
            observedCameraViewModels.TryRemove(removedCmv.Key, out _);
        }

        /// <summary>
        /// Only requests the lists. The results arrive asynchronously through CameraListReceived,
        /// one event per access user.
        /// </summary>
        public void LoadCameras()
        {
            logger.Info("Update of CameraList requested.");
            foreach (AccessUser user in statePointService.AccessUsers)
            {
                logger.Trace("Requesting CameraList for AccessUser '{0}'", user.Id);
                statePointService.LoadList(user, StatePointTypeList.CameraList);
                // Spaces out the requests by 25 ms per user, so with four users the loop blocks
                // for about 100 ms.
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Requests the grab-picture table of each access user; the results arrive in
        /// RecordsService_GrabPicRecordsLoaded.
        /// </summary>
        public void LoadSnapshots()
        {
            foreach (AccessUser user in recordsService.AccessUsers)
            {
                recordsService.LoadRecords(UserTable.GrabPic, user);
            }
        }

        /// <summary>
        /// Lets the next Init run again. The snapshot dictionary is left as it is here; Init clears
        /// it.
        /// </summary>
        public void Reset()
        {
            logger.Trace("Cleanup of internals.");
            isInitiated = false;
            currentCameraViewModels.Clear();
            observedCameraViewModels.Clear();
        }

        /// <summary>
        /// The result only reaches VideoService_SnapshotRequestSuccessful, which logs it.
        /// </summary>
        public void MakeSnapshot(int systemId, string cameraEntityId)
        {
            logger.Debug("Requesting snapshot of camera '{0}'", cameraEntityId);
            videoService.RequestSnapshot(cameraEntityId);
        }

        /// <summary>
        /// Removes only the local entry and raises no event.
        /// </summary>
        public void RemoveSnapshot(SnapshotViewModel snapshot)
        {
            if (currentSnapshotViewModels.ContainsKey(snapshot.Key))
            {
                currentSnapshotViewModels.TryRemove(snapshot.Key, out _);
            }
        }

        /// <summary>
        /// Asks the records service to delete all given snapshots by Guid in one call; the local
        /// dictionary is not changed here.
        /// </summary>
        public void RemoveSnapshot(SnapshotViewModel[] snapshotViewModel)
        {
            recordsService.DeleteRecord(UserTable.GrabPic, snapshotViewModel.Select(svm => svm.Guid).ToArray());
        }

        /// <summary>
        /// Replaces the whole repository content. The delete runs first, so if no camera qualifies
        /// the repository ends up empty.
        /// </summary>
        public void StoreCameraInfo()
        {
            cameraInfoRepository.DeleteAllCameraInfos();
            // A camera is kept only if it differs from the defaults: marked favorite, not scanned,
            // or given a sort or scan index. A camera with IsFavorite false, IsScanned true and
            // both indexes at int.MaxValue is not stored.
            RepositoryCameraInfo[] toStoreInfos = currentCameraViewModels.Values
                .Where(cam => cam.IsFavorite || !cam.IsScanned || !cam.SortIndex.Equals(int.MaxValue) || !cam.ScanIndex.Equals(int.MaxValue))
                .Select(x => new RepositoryCameraInfo
                {
                    Id = x.Key,
                    IsFavorite = x.IsFavorite,
                    IsScanned = x.IsScanned,
                    SortIndex = x.SortIndex,
                    ScanIndex = x.ScanIndex,
                    Owner = x.Owner
                })
                .ToArray();

            if (!toStoreInfos.Any())
            {
                return;
            }

            logger.Debug("Storing '{0}' extended camera configurations.", toStoreInfos.Length);
            cameraInfoRepository.AddCameraInfo(toStoreInfos);
        }

        #endregion Public Methods

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Follows the standard dispose pattern. With disposing false nothing is released, because
        /// only managed objects and event hookups are held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            firstLoadWait.Dispose();

            statePointService.CameraListReceived -= StatePointService_CameraListReceived;
            videoService.SnapshotRequestSuccessful -= VideoService_SnapshotRequestSuccessful;
            recordsService.GrabPicRecordsLoaded -= RecordsService_GrabPicRecordsLoaded;
            tableSubscriptionService.GrabPicUpdated -= TableSubscriptionService_GrabPicUpdated;
            tableSubscriptionService.ContactListUpdated -= TableSubscriptionService_ContactListUpdated;
            subscriptionService.PresenceStatePointChanged -= Service_PresenceStatePointChanged;
            subscriptionService.CameraStatePointChanged -= SubscriptionService_CameraStatePointChanged;
        }

        #endregion IDisposable Implementation

        #region Protected Methods

        protected virtual void OnCameraListUpdated(ListUpdatedEventArgs<CameraViewModel> e)
        {
            // The handler is copied into a local variable first, so a subscriber that detaches
            // between the null check and Invoke cannot cause a null call.
            EventHandler<ListUpdatedEventArgs<CameraViewModel>> handler = CameraListUpdated;
            logger.Trace("Invoking {0} event", nameof(CameraListUpdated));
            handler?.Invoke(this, e);
        }

        protected virtual void OnSnapshotViewModelListUpdated(ListUpdatedEventArgs<SnapshotViewModel> e)
        {
            EventHandler<ListUpdatedEventArgs<SnapshotViewModel>> handler = SnapshotViewModelListUpdated;
            logger.Trace("Invoking {0} event", nameof(SnapshotViewModelListUpdated));
            handler?.Invoke(this, e);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Diffs the received list against the cached cameras of the same SystemId, matching keys
        /// without regard to case. For example, with cached A and B and a received B and C, C is
        /// added and A is removed. B counts as updated only if its Status or DisplayName (compared
        /// without case) changed.
        /// </summary>
        private void StatePointService_CameraListReceived(object sender, GenericListQueriedEventArgs<CameraDto> e)
        {
            logger.Info("'{0}' cameras received from AccessUser '{1}'", e.Content.Length, e.SystemId);

            // Find cameras which are not contained in list anymore and remove them
            CameraViewModel[] oldUserCameras = currentCameraViewModels.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();
            // These are fresh instances; only the added ones are stored, and the updated ones
            // serve only as a source of values.
            CameraViewModel[] currentUserCameras = mapper.Map<CameraDto[], CameraViewModel[]>(e.Content);

            CameraViewModel[] addCameraViewModels = currentUserCameras.Where(c => !oldUserCameras.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
            CameraViewModel[] removeCameraViewModels = oldUserCameras.Where(c => !currentUserCameras.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
            CameraViewModel[] updateCameraViewModels = currentUserCameras.Where(c =>
            {
                return oldUserCameras.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && (!c.Status.Equals(d.Status) || !c.DisplayName.Equals(d.DisplayName, StringComparison.OrdinalIgnoreCase)));
            }).ToArray();

            logger.Debug("Updating current camera list containing '{0}' cameras: adding '{1}', removing '{2}', updating '{3}'", oldUserCameras.Length, addCameraViewModels.Length, removeCameraViewModels.Length, updateCameraViewModels.Length);

            foreach (CameraViewModel c in addCameraViewModels)
            {
                logger.Trace("Adding Camera '{0}' to dictionary.", c.Key);

                AddCameraViewModel(c);
            }

            foreach (CameraViewModel c in removeCameraViewModels)
            {
                // A failed removal is only logged; the camera is still reported as removed in the
                // event.
                if (!currentCameraViewModels.TryRemove(c.Key, out CameraViewModel _))
                {
                    logger.Debug("Unable to remove CameraViewModel '{0}_{1}' from the dictionary", c.SystemId, c.Key);
                }
            }

            // The stored instance is changed in place rather than replaced, so the favorite, sort
            // and scan values loaded from the repository remain.
            foreach (CameraViewModel camera in updateCameraViewModels)
            {
                if (!currentCameraViewModels.ContainsKey(camera.Key))
                {
                    logger.Warn("Camera to update '{0}' was not found in collection.", camera.Key);
                    continue;
                }

                CameraViewModel internalModel = currentCameraViewModels[camera.Key];
                internalModel.DisplayName = camera.DisplayName;
                internalModel.Status = camera.Status;
            }

            // Lists for any system release Init's wait, and only the first one changes the event's
            // state.
            if (!firstLoadWait.IsSet)
            {
                firstLoadWait.Set();
            }

            // The event is raised for every received list, even when all three arrays are empty.
            OnCameraListUpdated(ListUpdatedEventArgs<CameraViewModel>.Create(addCameraViewModels, removeCameraViewModels, updateCameraViewModels));
        }

        /// <summary>
        /// Stores the camera first, then sets the repository's current owner and copies the saved
        /// favorite, sort and scan values onto the same instance.
        /// </summary>
        private void AddCameraViewModel(CameraViewModel cameraViewModel)
        {
            if (currentCameraViewModels.ContainsKey(cameraViewModel.Key))
            {
                logger.Warn("Camera '{0}' already contained in list", cameraViewModel.Key);
                return;
            }

            currentCameraViewModels.TryAdd(cameraViewModel.Key, cameraViewModel);

            // We have to rely on the repository in this case, because the camera list always resets on login when app window reopens and we loose the location information
            // This leads to the fact, that favorite switches and locations get always lost on app startup
            cameraViewModel.Owner = cameraInfoRepository.CurrentOwner;
            RepositoryCameraInfo cameraInfo = cameraInfoRepository.GetCameraInfo(cameraViewModel.Key);

            // Without a saved entry, the values the mapper gave the camera stay unchanged.
            if (cameraInfo == null)
            {
                return;
            }

            cameraViewModel.IsFavorite = cameraInfo.IsFavorite;
            cameraViewModel.SortIndex = cameraInfo.SortIndex;
            cameraViewModel.IsScanned = cameraInfo.IsScanned;
            cameraViewModel.ScanIndex = cameraInfo.ScanIndex;
        }

        private void TableSubscriptionService_ContactListUpdated(object sender, GenericListEventArgs<DataPlugin.Entities.Record.ContactDto> e)
        {
            // Looks up the access user among the sending service's users by the event's SystemId.
            // An unknown system, or a sender of a different type, ends the handler.
            AccessUser user = (sender as ITableSubscriptionService)?.AccessUsers.FirstOrDefault(a => a.Id.Equals(e.SystemId));
            if (user == null)
            {
                return;
            }

            logger.Trace("ContactList update detected, requesting CameraList for AccessUser '{0}'", user.Id);
            // A contact list change triggers a reload of that one user's camera list. The diff in
            // CameraListReceived then picks up any changes.
            statePointService.LoadList(user, StatePointTypeList.CameraList);
        }

        private void Service_PresenceStatePointChanged(object sender, EventArgs<DataPlugin.Entities.StatePoint.StatePointDto<DataPlugin.Entities.Record.ServerContactStatus>> e)
        {
            // Presence keys are turned into camera keys by replacing every "presence" in the key
            // with "camera". Updates with no matching cached camera are dropped.
            string key = e.Content.Key.Replace("presence", "camera");
            if (!currentCameraViewModels.ContainsKey(key))
            {
                return;
            }

            CameraViewModel camera = currentCameraViewModels[key];

            // Every presence value other than Unclassified counts as online.
            bool isOnline = !e.Content.Value.Equals(DataPlugin.Entities.Record.ServerContactStatus.Unclassified);

            // No need to update state, if nothing has changed
            if (camera.IsOnline == isOnline)
            {
                return;
            }

            camera.IsOnline = isOnline;
            logger.Trace("Changed IsOnline of '{0}' to '{1}'", key, isOnline);

            // The interactivity service identifies the camera by SystemId and Entity joined with
            // an underscore, not by the dictionary key.
            interactivityService.UpdateCameraOnlineStatus($"{camera.SystemId}_{camera.Entity}", isOnline);
        }

        /// <summary>
        /// Connected maps to Online and every other server status to Offline. Unlike presence
        /// changes, no event or notification follows.
        /// </summary>
        private void SubscriptionService_CameraStatePointChanged(object sender, EventArgs<DataPlugin.Entities.StatePoint.StatePointDto<ServerCameraStatus>> e)
        {
            if (!currentCameraViewModels.ContainsKey(e.Content.Key))
            {
                return;
            }

            CameraViewModel cameraViewModel = currentCameraViewModels[e.Content.Key];

            cameraViewModel.Status = e.Content.Value == ServerCameraStatus.Connected ? CameraStatus.Online : CameraStatus.Offline;
            logger.Trace("Changed status of '{0}' to '{1}'", e.Content.Key, cameraViewModel.Status);
        }

        /// <summary>
        /// Diffs the loaded records against the cached snapshots of the same SystemId, matching
        /// keys without regard to case. Only the new records are mapped to view models; the
        /// removals are the cached instances.
        /// </summary>
        private void RecordsService_GrabPicRecordsLoaded(object sender, GenericListQueriedEventArgs<DataPlugin.Entities.Record.GrabPicRecordDto> e)
        {
            SnapshotViewModel[] oldSnapshotViewModels = currentSnapshotViewModels.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();

            DataPlugin.Entities.Record.GrabPicRecordDto[] addGrabPicViewModels = e.Content.Where(c => !oldSnapshotViewModels.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
            SnapshotViewModel[] removeGrabPicViewModels = oldSnapshotViewModels.Where(c => !e.Content.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();

            logger.Debug("Updating current snapshot list containing '{0}' images, adding '{1}', removing '{2}'", oldSnapshotViewModels.Length, addGrabPicViewModels.Length, removeGrabPicViewModels.Length);

            HandleGrabPicUpdates(mapper.Map<DataPlugin.Entities.Record.GrabPicRecordDto[], SnapshotViewModel[]>(addGrabPicViewModels), removeGrabPicViewModels);
        }

        /// <summary>
        /// Only Add and Delete updates are handled; any other update type is ignored. Both pass
        /// mapped copies of the items, with an empty list on the other side.
        /// </summary>
        private void TableSubscriptionService_GrabPicUpdated(object sender, TableSubscriptionUpdatedEventArgs<DataPlugin.Entities.Record.GrabPicRecordDto> e)
        {
            if (e.Update.Equals(TableUpdateType.Add))
            {
                HandleGrabPicUpdates(mapper.Map<DataPlugin.Entities.Record.GrabPicRecordDto[], SnapshotViewModel[]>(e.Items), new System.Collections.Generic.List<SnapshotViewModel>());
            }
            else if (e.Update.Equals(TableUpdateType.Delete))
            {
                HandleGrabPicUpdates(new System.Collections.Generic.List<SnapshotViewModel>(), mapper.Map<DataPlugin.Entities.Record.GrabPicRecordDto[], SnapshotViewModel[]>(e.Items));
            }
        }

        /// <summary>
        /// Applies additions and removals to the snapshot dictionary and raises one event with only
        /// the entries that actually changed. The updated list is always empty.
        /// </summary>
        private void HandleGrabPicUpdates(System.Collections.Generic.IEnumerable<SnapshotViewModel> addedEntries, System.Collections.Generic.IEnumerable<SnapshotViewModel> removedEntries)
        {
            ConcurrentDictionary<string, SnapshotViewModel> currentCollection = currentSnapshotViewModels;

            // TryAdd skips a key that is already present, and such entries are not listed as
            // added in the event.
            SnapshotViewModel[] addEntries = addedEntries.Where(entry => currentCollection.TryAdd(entry.Key, entry)).ToArray();

            foreach (SnapshotViewModel entry in addEntries)
            {
                logger.Trace("Adding SnapshotViewModel '{0}' to dictionary.", entry.Key);
            }

            System.Collections.Generic.List<SnapshotViewModel> removeEntries = new System.Collections.Generic.List<SnapshotViewModel>();
            foreach (SnapshotViewModel entry in removedEntries)
            {
                // The removed list gets the instance that was stored, not the passed one. So for a
                // table delete, subscribers get the same object they got when it was added.
                if (!currentCollection.TryRemove(entry.Key, out SnapshotViewModel model))
                {
                    logger.Debug("Unable to remove SnapshotViewModel '{0}' from the dictionary", entry.SystemId, entry.Key);
                }
                else
                {
                    removeEntries.Add(model);
                }
            }

            OnSnapshotViewModelListUpdated(ListUpdatedEventArgs<SnapshotViewModel>.Create(addEntries, removeEntries.ToArray(), System.Array.Empty<SnapshotViewModel>()));
        }

        /// <summary>
        /// Only logs whether the snapshot request succeeded; no cached state or event depends on
        /// it.
        /// </summary>
        private void VideoService_SnapshotRequestSuccessful(object sender, GenericResultEventArgs<bool> e)
        {
            logger.Debug("Snapshot request was{0} successful.", e.Value ? string.Empty : " not");
        }

        #endregion Private Methods
    }
}
