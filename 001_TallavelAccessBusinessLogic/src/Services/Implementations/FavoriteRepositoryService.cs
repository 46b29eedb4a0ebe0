/*
 * Stores, removes, lists and looks up favorite items in the local LiteDB file, each call opening
 * its own LiteRepository on AppCommons.LocalDatabasePath and disposing it at the end. Every
 * operation is scoped to the current AppCommons.EntityId: items are stamped with it as Owner when
 * written, and queries and deletes match Owner against it ignoring case. Database errors from
 * insert, delete and listing are logged and swallowed, so callers get no exception and, when
 * listing, an empty array.
 */
using System;
using System.Linq;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.Logging;
using LiteDB;

namespace Tallavel.Access.BusinessLogic.Services.Implementations
{
    internal class FavoriteRepositoryService : IFavoriteRepositoryService
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly AppCommons appCommons;

        public FavoriteRepositoryService(AppCommons appCommons)
        {
            this.appCommons = appCommons;
        }

        public void CreateStatePointFavorite(FavoriteItem favoriteItem)
        {
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                logger.Debug("Adding '{0}' to favorite database table", favoriteItem);
                // Stamping the owner here ties the stored row to the current entity, so
                // RetrieveFavoriteItems and CheckFavorite for another entity will not see it.
                favoriteItem.Owner = this.appCommons.EntityId;
                try
                {
                    // Only LiteException is caught; any other exception from the insert reaches
                    // the caller.
                    db.Insert(favoriteItem);
                }
                catch (LiteException e)
                {
                    logger.Error(e, "Encountered an error while trying to add a favorite to the database.");
                }
            }
        }

        public void DeleteStatePointFavorite(FavoriteItem statePointFavorite)
        {
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                // Sets Owner on the caller's object as a side effect; the delete itself matches on
                // the current entity id, not on this property.
                statePointFavorite.Owner = this.appCommons.EntityId;
                logger.Debug("Removing '{0}' from favorite database table", statePointFavorite);
                try
                {
                    // Removes every row whose DbId and Owner both match, ignoring case under the
                    // current culture, so duplicates with the same DbId are all deleted.
                    db.DeleteMany<FavoriteItem>(x => x.DbId.Equals(statePointFavorite.DbId, StringComparison.CurrentCultureIgnoreCase)
                                                    && x.Owner.Equals(this.appCommons.EntityId, StringComparison.CurrentCultureIgnoreCase));
                }
                catch (LiteException litEx)
                {
                    logger.Error(litEx, "Encountered an error while trying to remove a favorite from the database.");
                }
            }
        }

        public FavoriteItem[] RetrieveFavoriteItems()
        {
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                logger.Debug("Loading all StatePointFavorites from the database.");
                try
                {
                    var result = db.Query<FavoriteItem>()
                                   .Where(x => x.Owner.Equals(this.appCommons.EntityId, StringComparison.CurrentCultureIgnoreCase)).ToArray();
                    logger.Debug("'{0}' StatePointFavorites retrieved from the database.", result.Length);
                    return result;
                }
                catch (LiteException e)
                {
                    logger.Error(e, "Encountered an error while trying to load the favorites from the database.");
                }
            }
            // Reached only when the query threw a LiteException; an empty database instead returns
            // an empty array from inside the try.
            return Array.Empty<FavoriteItem>();
        }

        public bool CheckFavorite(string key)
        {
            using (var db = new LiteRepository(this.appCommons.LocalDatabasePath))
            {
                // The key is prefixed with the entity id, for example entity "A" and key "door1"
                // are looked up as "A_door1".
                var dbId = this.appCommons.EntityId + "_" + key;
                // Unlike the other methods, no exception is caught here, so a database error
                // reaches the caller.
                var anzahl = db.Query<FavoriteItem>().Where(x => x.DbId.Equals(dbId, StringComparison.CurrentCultureIgnoreCase)
                                                                 && x.Owner.Equals(this.appCommons.EntityId, StringComparison.CurrentCultureIgnoreCase)).Count();
                if (anzahl > 0)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
