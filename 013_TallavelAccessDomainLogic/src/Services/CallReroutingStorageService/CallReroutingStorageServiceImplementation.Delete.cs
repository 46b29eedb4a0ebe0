/*
 * Removes the stored call rerouting value of one address, first from the in-memory cache and then
 * from the LiteDB rows that the current session's entity owns.
 */
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.CallReroutingStorageService
{
    internal partial class CallReroutingStorageServiceImplementation
    {
        /// <summary>
        /// Forgets the stored value of the address, in the cache and in the user's rows.
        /// </summary>
        public Result DeleteCallReroutingValue(string callReroutingAddress)
        {
            if (string.IsNullOrEmpty(callReroutingAddress))
            {
                return Result.Fail("callReroutingAddress was empty");
            }

            // A missing cache entry is no error; the database rows are still deleted.
            currentCallReroutings_.TryRemove(callReroutingAddress, out _);

            using (var db = GetLiteDatabase())
            {
                var collection = db.GetCollection<CallReroutingStorageItem>(CallReroutingCollectionName);

                // Rows of other owners with the same key stay, and deleting zero rows still ends
                // in Ok.
                collection.DeleteMany(x => x.Owner.Equals(SessionData.EntityId) && x.Key.Equals(callReroutingAddress));
            }

            return Result.Ok();
        }
    }
}
