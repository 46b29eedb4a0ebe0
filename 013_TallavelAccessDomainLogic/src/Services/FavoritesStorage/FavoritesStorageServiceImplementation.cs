/*
 * Tracks the session owner's favorite addresses in a LiteDB collection, with a dictionary cache
 * keyed by address. Initialize reloads the cache from the owner's rows. CheckIsFavorite reads only
 * the cache, while add and remove change both the database and the cache. Empty keys and calls
 * that change nothing return success rather than failure.
 */
using System.Collections.Concurrent;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.FavoritesStorage
{
    internal class FavoritesStorageServiceImplementation : LocalDatabaseBaseService,
         IFavoritesStorageService
    {
        private const string FavoriteCollectionName = "favorites";

        public FavoritesStorageServiceImplementation(ILogger logger,
            AppCommons appCommons,
            SessionData sessionData)
            : base(logger, appCommons, sessionData)
        {
        }

        public void Initialize()
        {
            currentFavorites_.Clear();

            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<FavoriteItem>(FavoriteCollectionName);

                var loadedFavorites = collection.Query().Where(x => x.Owner.Equals(SessionData.EntityId)).ToList();

                foreach (var favoriteItem in loadedFavorites)
                {
                    // TryAdd keeps the first row when an address appears more than once.
                    currentFavorites_.TryAdd(favoriteItem.Address, favoriteItem);
                }
            }
        }

        public Result<bool> CheckIsFavorite(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Result.Ok(false);
            }

            if (currentFavorites_.ContainsKey(key))
            {
                return Result.Ok(true);
            }

            return Result.Ok(false);
        }

        public Result AddToFavorites(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                // Ok(false) is a successful Result<bool> returned as Result, so an empty key
                // counts as success and nothing is stored.
                return Result.Ok(false);
            }

            if (currentFavorites_.ContainsKey(key))
            {
                return Result.Ok();
            }

            var favoriteItem = new FavoriteItem
                               {
                                   Address = key,
                                   Owner = SessionData.EntityId
                               };

            // The row is inserted before the cache is updated, so an exception from Insert leaves
            // the cache without the key.
            using (var db = GetLiteDatabase())
            {
                var favoritesCollection = db.GetCollection<FavoriteItem>(FavoriteCollectionName);

                favoritesCollection.Insert(favoriteItem);
            }

            currentFavorites_.TryAdd(key, favoriteItem);

            return Result.Ok();
        }

        public Result RemoveFromFavorites(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Result.Ok(false);
            }

            if (currentFavorites_.ContainsKey(key) == false)
            {
                return Result.Ok(false);
            }

            // The item leaves the cache before the database delete, so a failed delete returns
            // Fail with the key already gone from the cache.
            if (currentFavorites_.TryRemove(key, out var removedItem))
            {
                using (var db = GetLiteDatabase())
                {
                    var favoritesCollection = db.GetCollection<FavoriteItem>(FavoriteCollectionName);

                    if (favoritesCollection.Delete(removedItem.Id))
                    {
                        return Result.Ok();
                    }

                    return Result.Fail("Unable to delete item from local database");
                }
            }

            // Reached only if another thread removed the key between the check and TryRemove.
            return Result.Ok();
        }

        private readonly ConcurrentDictionary<string, FavoriteItem> currentFavorites_ = new();
    }
}
