/*
 * Keeps per-camera display settings for the session owner in a LiteDB collection, mirrored in a
 * dictionary keyed by camera key. Initialize must run first: it reloads the owner's rows and
 * snapshots each one, and later reads come only from that dictionary. Create, update and delete
 * write through to the database and keep the dictionary and the snapshots in step. CleanUp empties
 * the dictionary and clears IsInitialized.
 */
using System.Collections.Concurrent;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.CameraDataStorageService
{
    public sealed class CameraDataItem : LiteDbBaseStorageItem
    {
        public string CameraKey { get; set; }
        public bool IsObserved { get; set; } = true;
        public bool IsScanned { get; set; } = true;
        public int ObserveIndex { get; set; } = -1;
        public int ScanIndex { get; set; } = -1;

        /// <summary>
        /// True only when all four values equal their starting values: observed, scanned and both
        /// indexes -1.
        /// </summary>
        public bool IsDefault => IsObserved && IsScanned && ObserveIndex == -1 && ScanIndex == -1;

        /// <summary>
        /// Compares against the last UpdateOrgValues snapshot. The snapshot booleans start false
        /// while the properties start true, so a new item that was never stored reports true; the
        /// index snapshots start at -1 and match.
        /// </summary>
        public bool UpdateRequired => orgIsScanned_ != IsScanned
                                   || orgIsObserved_ != IsObserved
                                   || orgScanIndex_ != ScanIndex
                                   || orgObserveIndex_ != ObserveIndex;

        internal void UpdateOrgValues()
        {
            orgIsObserved_ = IsObserved;
            orgIsScanned_ = IsScanned;
            orgObserveIndex_ = ObserveIndex;
            orgScanIndex_ = ScanIndex;
        }

        private bool orgIsObserved_;
        private bool orgIsScanned_;
        private int orgObserveIndex_ = -1;
        private int orgScanIndex_ = -1;
    }

    internal class CameraDataStorageServiceImplementation : LocalDatabaseBaseService,
         ICameraDataStorageService
    {
        private const string CameraDataCollectionName = "cameradataitems";

        public CameraDataStorageServiceImplementation(ILogger logger,
            AppCommons appCommons,
            SessionData sessionData)
            : base(logger, appCommons, sessionData)
        {
        }

        public bool IsInitialized { get; set; }

        public void Initialize()
        {
            cameraDataDictionary_.Clear();

            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<CameraDataItem>(CameraDataCollectionName);

                var items = collection.Query()
                                      .Where(x => x.Owner.Equals(SessionData.EntityId))
                                      .ToList();

                foreach (var cameraDataItem in items)
                {
                    // TryAdd keeps the first row for a camera key if the owner has several.
                    cameraDataDictionary_.TryAdd(cameraDataItem.CameraKey, cameraDataItem);

                    // The snapshot is taken right after loading, so UpdateRequired stays false
                    // until the caller changes a value.
                    cameraDataItem.UpdateOrgValues();
                }
            }

            IsInitialized = true;
        }

        public void CleanUp()
        {
            cameraDataDictionary_.Clear();

            IsInitialized = false;
        }

        public bool TryGetCameraDataItem(in string cameraKey, out CameraDataItem cameraDataItem)
        {
            cameraDataItem = null;

            // Reads the dictionary only, so every lookup fails before Initialize.
            if (cameraDataDictionary_.ContainsKey(cameraKey))
            {
                cameraDataItem = cameraDataDictionary_[cameraKey];

                return true;
            }

            return false;
        }

        public bool TryDeleteCameraDataItem(in CameraDataItem cameraDataItem)
        {
            var success = false;

            // Owner is overwritten with the session owner before any check, so callers need not
            // set it.
            cameraDataItem.Owner = SessionData.EntityId;

            if (cameraDataDictionary_.ContainsKey(cameraDataItem.CameraKey))
            {
                using (var db = GetLiteDatabase())
                {
                    var collection = db.GetCollection<CameraDataItem>(CameraDataCollectionName);

                    // Deletes by Id; a cached item with no matching row returns false and stays in
                    // the dictionary.
                    if (collection.Exists(Query.EQ("_id", cameraDataItem.Id)))
                    {
                        collection.Delete(cameraDataItem.Id);

                        cameraDataDictionary_.TryRemove(cameraDataItem.CameraKey, out _);

                        success = true;
                    }
                }
            }
            else
            {
                // no update needed
                success = true;
            }

            return success;
        }

        public bool TryUpdateCameraDataItem(in CameraDataItem cameraDataItem)
        {
            var success = false;

            cameraDataItem.Owner = SessionData.EntityId;

            if (cameraDataDictionary_.ContainsKey(cameraDataItem.CameraKey))
            {
                using (var db = GetLiteDatabase())
                {
                    var collection = db.GetCollection<CameraDataItem>(CameraDataCollectionName);

                    // Update matches by Id, so the item must carry its stored row's Id; the
                    // snapshot that follows makes UpdateRequired false.
                    collection.Update(cameraDataItem);

                    cameraDataItem.UpdateOrgValues();

                    success = true;
                }
            }
            else
            {
                // Unknown camera keys are inserted instead, so update also serves as create.
                success = TryCreateCameraDataItem(cameraDataItem);
            }

            return success;
        }

        public bool TryCreateCameraDataItem(CameraDataItem cameraDataItem)
        {
            var success = false;

            cameraDataItem.Owner = SessionData.EntityId;

            // A key already in the dictionary makes this return false without touching the
            // database.
            if (cameraDataDictionary_.ContainsKey(cameraDataItem.CameraKey) == false)
            {
                using (var db = GetLiteDatabase())
                {
                    var collection = db.GetCollection<CameraDataItem>(CameraDataCollectionName);

                    // The same instance is inserted and cached, so later edits to it show through
                    // TryGetCameraDataItem before they are saved.
                    collection.Insert(cameraDataItem);

                    cameraDataItem.UpdateOrgValues();

                    cameraDataDictionary_.TryAdd(cameraDataItem.CameraKey, cameraDataItem);

                    success = true;
                }
            }

            return success;
        }

        #region ICameraDataService explict implementors

        bool ICameraDataStorageService.TryGetCameraDataItem(in string cameraKey, out CameraDataItem cameraDataItem)
        {
            // The interface members forward to the public methods above, which take the same in
            // parameters.
            return TryGetCameraDataItem(in cameraKey, out cameraDataItem);
        }

        bool ICameraDataStorageService.TryDeleteCameraDataItem(in CameraDataItem cameraDataItem)
        {
            return TryDeleteCameraDataItem(in cameraDataItem);
        }

        bool ICameraDataStorageService.TryUpdateCameraDataItem(in CameraDataItem cameraDataItem)
        {
            return TryUpdateCameraDataItem(in cameraDataItem);
        }

        #endregion

        private readonly ConcurrentDictionary<string, CameraDataItem> cameraDataDictionary_ = new();
    }
}
