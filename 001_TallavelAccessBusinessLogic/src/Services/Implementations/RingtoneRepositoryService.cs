/*
 * Keeps the mapping from call categories to ringtone names in the "RingtoneMapping" collection of
 * the local LiteDB file, scoped to the current AppCommons.EntityId as owner. Reading returns the
 * owner's rows, and when there are none it builds a default set, saves it and returns it. The
 * write methods open a repository per call and do nothing when the entity id is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.Logging;
using LiteDB;

namespace Tallavel.Access.BusinessLogic.Services.Implementations
{
    internal class RingtoneRepositoryService : IRingtoneRepositoryService
    {
        private static readonly string CollectionName = "RingtoneMapping";
        private readonly AppCommons appCommons;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public RingtoneRepositoryService(AppCommons appCommons)
        {
            this.appCommons = appCommons;
        }

        public IList<RingtoneMappingViewModel> GetRingtoneMappings()
        {
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                // Owner is compared with string.Equals, which is ordinal and case-sensitive,
                // unlike the case-insensitive matching in the favorites store.
                var result = db.Query<RingtoneMappingViewModel>(CollectionName)
                                .Where(x => x.Owner.Equals(this.appCommons.EntityId))
                                .ToList();

                if (result.Any())
                {
                    return result;
                }

                logger.Debug("No mappings found, loading default mappings.");
                // Defaults are added to the same list that the query returned empty, so the caller
                // gets six mappings, one per Mapping value listed below.
                this.FillWithDefaultMappings(result);
                // If the entity id is null or empty, the save returns at once, so the defaults are
                // returned but not stored and are rebuilt with new Guids on the next call.
                this.SaveRingtoneMappings(result);
                return result;
            }
        }

        /// <summary>
        /// Replaces the owner's mappings as a whole: all existing rows for the entity are deleted
        /// first, then each list item is inserted, so an empty list clears them.
        /// </summary>
        public void SaveRingtoneMappings(List<RingtoneMappingViewModel> mappingList)
        {
            if (string.IsNullOrEmpty(this.appCommons.EntityId))
            {
                return;
            }
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                db.DeleteMany<RingtoneMappingViewModel>(rm => rm.Owner == this.appCommons.EntityId, CollectionName);

                foreach (var mapping in mappingList)
                {
                    db.Insert<RingtoneMappingViewModel>(mapping, CollectionName);
                }
            }
        }

        public void RemoveMapping(RingtoneMappingViewModel mapping)
        {
            if (string.IsNullOrEmpty(this.appCommons.EntityId))
            {
                return;
            }

            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                // Deletes by the mapping's Id in the _id field only, without checking the owner.
                var result = db.DeleteMany<RingtoneMappingViewModel>(Query.EQ("_id", mapping.Id), CollectionName);

                Console.WriteLine(result);
            }
        }

        public void AddMapping(RingtoneMappingViewModel mapping)
        {
            if (string.IsNullOrEmpty(this.appCommons.EntityId))
            {
                return;
            }

            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                db.Insert<RingtoneMappingViewModel>(mapping, CollectionName);
            }
        }

        public void UpdateMapping(RingtoneMappingViewModel mapping)
        {
            if (string.IsNullOrEmpty(this.appCommons.EntityId))
            {
                return;
            }

            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                // Update matches the stored document by the mapping's id; the entity id guard
                // above is the only check made here.
                db.Update<RingtoneMappingViewModel>(mapping, CollectionName);
            }
        }

        /// <summary>
        /// Each default gets a fresh Guid and the current entity as owner; Door and StoreyCall
        /// share the same ringtone name.
        /// </summary>
        private void FillWithDefaultMappings(List<RingtoneMappingViewModel> result)
        {
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.Concierge, KeyName = "Dreiklanggong", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.Internal, KeyName = "Glockenspiel", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.External, KeyName = "Marimba", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.Door, KeyName = "Suitcase 1", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.StoreyCall, KeyName = "Suitcase 1", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
            result.Add(new RingtoneMappingViewModel { Mapping = Mapping.Favorite, KeyName = "Suitcase 2", Id = Guid.NewGuid(), Owner = this.appCommons.EntityId });
        }
    }
}
