/*
 * Brings the local database schema up to CurrentVersion by reading the highest stored version row
 * and stepping it up one version at a time. Each step runs its migration and then upserts the
 * version row; a failed upsert stops the loop with an error. With no version row the database
 * counts as version 0. From an empty collection, one pass runs the zero-to-one step and inserts a
 * row with version 1, after which CheckIsUpdateRequired returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.DatabaseSchemaUpdateService
{
    internal sealed class DatabaseSchemaUpdateServiceImplementation : LocalDatabaseBaseService,
         IDatabaseSchemaUpdateService
    {
        private const int CurrentVersion = 1;
        private const string VersionInfoCollectionName = "accessdbversion";

        public DatabaseSchemaUpdateServiceImplementation(ILogger logger,
            AppCommons appCommons,
            SessionData sessionData)
            : base(logger, appCommons, sessionData)
        {
        }

        #region IDatabaseSchemaUpdateService implementor

        public bool CheckIsUpdateRequired()
        {
            var currentVersion = GetCurrentSchemaVersion();

            Logger.Info("Version [{0}] in database, version [{1}] in application", currentVersion.Version, CurrentVersion);

            // Version 0 from an empty collection is below 1, so a database without version rows
            // needs an update.
            return currentVersion.Version < CurrentVersion;
        }

        public Result UpdateDatabaseSchema()
        {
            var currentVersion = GetCurrentSchemaVersion();

            if (currentVersion == null)
            {
                return Result.Ok();
            }

            if (currentVersion.Version >= CurrentVersion)
            {
                return Result.Ok();
            }

            // The loop body runs at least once, because the check above guarantees Version <
            // CurrentVersion.
            do
            {
                currentVersion.Version++;

                // Each version number maps to its own step; a version with no matching branch only
                // has its number stored.
                if (currentVersion.Version == 1)
                {
                    ExecuteUpdateFromZeroToOne();
                }

                if (UpdateSchemaVersionInDatabase(currentVersion) == false)
                {
                    return Result.Fail("Update of version database failed!");
                }
            } while (currentVersion.Version < CurrentVersion);

            return Result.Ok();
        }

        #endregion

        #region implementation

        private SchemaVersion GetCurrentSchemaVersion()
        {
            List<SchemaVersion> schemaVersions;

            using (var db = GetLiteDatabase())
            {
                // Only the highest version row is read; when none exists, a version 0 item is
                // created in memory but not stored.
                schemaVersions = db.GetCollection<SchemaVersion>(VersionInfoCollectionName)
                                   .Query()
                                   .OrderByDescending(x => x.Version)
                                   .Limit(1)
                                   .ToList();

                if (schemaVersions.Any() == false)
                {
                    // default item
                    schemaVersions.Add(new SchemaVersion
                                       {
                                           Version = 0
                                       });
                }
            }

            return schemaVersions.FirstOrDefault();
        }

        private bool UpdateSchemaVersionInDatabase(SchemaVersion schemaVersion)
        {
            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<SchemaVersion>(VersionInfoCollectionName);

                try
                {
                    Logger.Debug("Upserting to [{0}]", schemaVersion);

                    // Upsert updates the row with this Id or inserts it, so a row read back from
                    // the database is updated rather than duplicated.
                    collection.Upsert(schemaVersion);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Encountered a problem while trying to update the version information in the database.");
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region update execution

        private void ExecuteUpdateFromZeroToOne()
        {
            Logger.Info("Updating DB schema from [0] to [1]");

            var storageFolderPath = Path.GetDirectoryName(AppCommons.LocalDatabasePath);
            if (string.IsNullOrEmpty(storageFolderPath))
            {
                return;
            }

            // The pattern also matches the file name in LocalDatabasePath, so this step removes
            // that file along with any other matching files in the folder.
            var filesToDelete = Directory.EnumerateFiles(storageFolderPath, "TallavelAccess*.db");

            foreach (var file in filesToDelete)
            {
                try
                {
                    // A failed delete is logged and the loop moves on, so this step never fails
                    // the update.
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Encountered a problem while trying to delete file [{0}]", file);
                }
            }
        }

        #endregion
    }

    #region type declarations

    internal sealed class SchemaVersion
    {
        /// <summary>
        /// Each new instance gets a fresh Guid, which makes the in-memory version 0 item insert a
        /// new row on its first upsert.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Version { get; set; }

        public override string ToString()
        {
            return $"DB schema v{Version}";
        }
    }

    #endregion
}
