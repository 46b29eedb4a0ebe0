using System;
using System.Linq;
using LiteDB;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.Services.Implementations
{
    /// <summary>
    /// Provides access to database storage for <see cref="VideoHandling.SubscribedCameraInfo"/>.
    /// </summary>
    internal class CameraInfoRepositoryService : ICameraInfoRepositoryService
    {
        /// <summary>
        /// Insert, delete and query all use this collection name. Records stored under another name
        /// are not read by this service.
        /// </summary>
        private static readonly string CollectionName = "CameraInfo";

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly AppCommons appCommons;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInfoRepositoryService"/> class.
        /// </summary>
        /// <param name="appCommons"></param>
        public CameraInfoRepositoryService(AppCommons appCommons)
        {
            this.appCommons = appCommons;
        }

        /// <summary>
        /// Gets the current owner.
        /// </summary>
        public string CurrentOwner => appCommons.EntityId;

        /// <summary>
        /// Adds a <see cref="VideoHandling.SubscribedCameraInfo"/>.
        /// </summary>
        /// <param name="cameras"></param>
        public void AddCameraInfo(RepositoryCameraInfo[] cameras)
        {
            // An empty array returns before the database is opened. A null array throws from
            // Any().
            if (!cameras.Any())
            {
                // nothing to add
                return;
            }

            // Each call opens its own repository on the local database file. The using declaration
            // disposes it when the method returns.
            using var repository = new LiteRepository(this.appCommons.LocalDatabasePath);
            try
            {
                foreach (var cameraInfo in cameras)
                {
                    // DbId is built as Owner + "_" + Id, so the owner must be set before Insert.
                    // For example, owner "u1" and id "cam7" give key "u1_cam7". The owner stays
                    // empty when there is no entity id.
                    if (string.IsNullOrEmpty(cameraInfo.Owner) && !string.IsNullOrEmpty(appCommons.EntityId))
                    {
                        // set owner (should not happen because the owner should be set early on)
                        cameraInfo.Owner = appCommons.EntityId;
                    }
                    logger.Debug("Inserting '{0}' CameraInfo  into local database.", cameraInfo.Id);
                    // LiteDB rejects an insert whose DbId already exists. The catch below logs
                    // that, the remaining cameras are skipped, and the caller is not told.
                    repository.Insert(cameraInfo, CollectionName);
                }
            }
            catch (LiteException x)
            {
                logger.Error(x, "Encountered an error while trying to add a camera to the database.");
            }
        }


        /// <summary>
        /// Deletes all <see cref="VideoHandling.SubscribedCameraInfo"/>.
        /// filters for entity id
        /// </summary>
        public void DeleteAllCameraInfos()
        {
            using var repository = new LiteRepository(this.appCommons.LocalDatabasePath);
            try
            {
                // Only records whose Owner matches the current entity id, ignoring case, are
                // deleted. Cameras of other owners stay in the collection.
                repository.DeleteMany<RepositoryCameraInfo>(x => x.Owner.Equals(appCommons.EntityId, StringComparison.OrdinalIgnoreCase), CollectionName);
            }
            catch (LiteException x)
            {
                logger.Error(x, "Encountered an error while trying to delete all cameras from the database.");
            }
        }

        /// <summary>
        /// Gets a <see cref="RepositoryCameraInfo"/> which id matches <paramref name="id"/>.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public RepositoryCameraInfo GetCameraInfo(string id)
        {

            using var repository = new LiteRepository(this.appCommons.LocalDatabasePath);
            {
                // This key is composed the same way as DbId, so entity "u1" and id "cam7" look up
                // "u1_cam7".
                string dbId = appCommons.EntityId + "_" + id;

                try
                {
                    var cameraInfoRecords = repository
                        .Query<RepositoryCameraInfo>(CollectionName)
                        .Where(cm => cm.DbId.Equals(dbId, StringComparison.OrdinalIgnoreCase) &&
                        cm.Owner.Equals(appCommons.EntityId, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    // Returns null when no record matches both the composed key and the owner.
                    return cameraInfoRecords.Any() ? cameraInfoRecords.First() : null;
                }
                catch (LiteException x)
                {
                    logger.Error(x, "Encountered an error while trying to read a camera from the database.");
                }
            }
            // Null is also returned after a LiteException, so callers cannot tell a missing camera
            // from a failed read.
            return null;
        }
    }
}
