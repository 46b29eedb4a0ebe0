/*
 * Stores one text value per call rerouting address for the current session owner in a LiteDB
 * collection, with an in-memory cache in front. Store and Retrieve both check the cache first.
 * Database rows are matched by owner and address, while the cache is keyed by address alone.
 * Retrieved and newly inserted items go into the cache, so later reads for that address skip the
 * database.
 */
using System.Collections.Concurrent;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.CallReroutingStorageService
{
    /// <summary>
    /// Row of the collection: Key holds the rerouting address and Value the stored text, while
    /// Owner and Id are inherited.
    /// </summary>
    internal sealed class CallReroutingStorageItem : LiteDbBaseStorageItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    internal partial class CallReroutingStorageServiceImplementation : LocalDatabaseBaseService,
         ICallReroutingStorageService
    {
        private const string CallReroutingCollectionName = "callreroutings";

        public CallReroutingStorageServiceImplementation(ILogger logger,
            AppCommons appCommons,
            SessionData sessionData)
            : base(logger, appCommons, sessionData)
        {
        }

        public Result StoreCallReroutingValue(string callReroutingAddress, string valueToStore)
        {
            if (string.IsNullOrEmpty(callReroutingAddress))
            {
                // Fail<string> builds a Result<string>, which is returned here as a plain Result.
                return Result.Fail<string>("callReroutingAddress was empty");
            }

            if (string.IsNullOrEmpty(valueToStore))
            {
                return Result.Fail<string>("valueToStore was empty");
            }

            var updateNeeded = false;

            if (currentCallReroutings_.ContainsKey(callReroutingAddress))
            {
                // A cached item is changed in place, so the cache shows the new value even before
                // the database write below.
                currentCallReroutings_[callReroutingAddress].Value = valueToStore;

                updateNeeded = true;
            }

            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<CallReroutingStorageItem>(CallReroutingCollectionName);

                if (updateNeeded == false)
                {
                    // Without a cached entry, the database decides whether this owner already has
                    // a row for the address.
                    updateNeeded = collection.Exists(x => x.Owner.Equals(SessionData.EntityId) && x.Key.Equals(callReroutingAddress));
                }

                var callReroutingStorageItem = new CallReroutingStorageItem
                                               {
                                                   Key = callReroutingAddress,
                                                   Owner = SessionData.EntityId,
                                                   Value = valueToStore
                                               };

                if (updateNeeded)
                {
                    // Update finds the row by its id, so the new item takes the stored row's id.
                    callReroutingStorageItem.Id = currentCallReroutings_.TryGetValue(callReroutingAddress, out var storedItem)
                        ? storedItem.Id
                        : collection.FindOne(x => x.Owner.Equals(SessionData.EntityId) && x.Key.Equals(callReroutingAddress)).Id;
                    collection.Update(callReroutingStorageItem);

                    return Result.Ok();
                }

                // Only the insert path caches the new item; an update found through the database
                // leaves the cache as it was.
                currentCallReroutings_.TryAdd(callReroutingAddress, callReroutingStorageItem);

                collection.Insert(callReroutingStorageItem);
            }

            return Result.Ok();
        }

        public Result<string> RetrieveCallReroutingValue(string callReroutingAddress)
        {
            if (string.IsNullOrEmpty(callReroutingAddress))
            {
                return Result.Fail<string>("callReroutingAddress was empty");
            }

            // A cache hit returns at once, without reading the database or checking the owner.
            if (currentCallReroutings_.ContainsKey(callReroutingAddress))
            {
                return Result.Ok(currentCallReroutings_[callReroutingAddress].Value);
            }

            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<CallReroutingStorageItem>(CallReroutingCollectionName);

                var storageItem = collection.FindOne(x => x.Owner.Equals(SessionData.EntityId) && x.Key.Equals(callReroutingAddress));

                if (storageItem != null)
                {
                    // TryAdd keeps any entry another thread added first.
                    currentCallReroutings_.TryAdd(callReroutingAddress, storageItem);

                    return Result.Ok(storageItem.Value);
                }
            }

            // A missing address gives a failure that carries the address in its message.
            return Result.Fail<string>($"No stored value found for [{callReroutingAddress}]");
        }

        private readonly ConcurrentDictionary< /* key */string, /* value */CallReroutingStorageItem> currentCallReroutings_ = new();
    }
}
