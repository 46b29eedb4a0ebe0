/*
 * Keeps the current session's ring tone mappings in the LiteDB collection "ringtones" and in an
 * in-memory cache keyed by mapping Id. Initialize reloads the cache with the rows whose Owner
 * equals the session's entity id. Lookups read only the cache, while adds, updates and deletes
 * change both the cache and the database, opening a new database connection each time.
 * ReadMappings reloads from the database when the cache is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services.RingToneMappingStorageService
{
	internal class RingToneMappingStorageServiceImplementation : LocalDatabaseBaseService, IRingToneMappingStorageService
	{
		private const string RingtoneCollectionName = "ringtones";
		/// <summary>
		/// Keyed by mapping Id; lookups by call number scan the values.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, RingToneMapping> currentMappings_ =
			new ConcurrentDictionary<Guid, RingToneMapping>();

		#region CONSTRUCTION

		public RingToneMappingStorageServiceImplementation(
			ILogger logger,
			AppCommons appCommons,
			SessionData sessionData) :
			base(logger, appCommons, sessionData)
		{
		}

		#endregion

		#region INITIALIZATION

		public void Initialize()
		{
			currentMappings_.Clear();

			using (var liteDatabase = GetLiteDatabase())
			{
				var mappings = liteDatabase.GetCollection<RingToneMapping>(RingtoneCollectionName);
				// Rows of other owners stay in the file but never enter the cache.
				var ringtoneCollection = mappings.Query()
					.Where(x => x.Owner.Equals(SessionData.EntityId))
					.ToList();

				foreach (var ringToneMapping in ringtoneCollection)
				{
					// TryAdd skips a second row with the same Id instead of throwing.
					currentMappings_.TryAdd(ringToneMapping.Id, ringToneMapping);
				}
			}
		}

		#endregion

		#region PUBLIC METHODS

		public Result AddOrUpdateMapping(RingToneMapping mapping)
		{
			if (mapping == null)
			{
				return Result.Fail($"Mapping, call number or jingle name was null or empty.");
			}

			// A call number is required only for Unique mappings, while a jingle name is always
			// required.
			if ((mapping.TypeMapping == RingToneTypeMapping.Unique && string.IsNullOrEmpty(mapping.CallNumber)) ||
				string.IsNullOrEmpty(mapping.JingleName))
			{
				return Result.Fail($"Mapping, call number or jingle name was null or empty.");
			}

			var updateMapping = false;
			// A cached Id means an update. Otherwise a cached mapping with the same call number is
			// looked up. If it has the same jingle, nothing is written. If the jingle differs, the
			// new object takes that mapping's Id, so the existing row is updated rather than a
			// duplicate inserted.
			if (currentMappings_.ContainsKey(mapping.Id))
			{
				updateMapping = true;
			}
			else
			{
				// An empty call number makes this lookup fail, so such mappings are always
				// inserted as new.
				var readMappingResult = ReadMappingForNumber(mapping.CallNumber);
				if (readMappingResult.IsSuccess)
				{
					if (readMappingResult.Value.JingleName != mapping.JingleName)
					{
						updateMapping = true;
						mapping.Id = readMappingResult.Value.Id;
					}
					else
					{
						return Result.Ok();
					}
				}
			}

			using (var liteDatabase = GetLiteDatabase())
			{
				var mappings = liteDatabase.GetCollection<RingToneMapping>(RingtoneCollectionName);
				if (updateMapping)
				{
					mappings.Update(mapping);
					// Changed fields are copied into the cached instance, which the audio replay
					// handler shares, so the cache matches the database.
					var cachedMapping = currentMappings_[mapping.Id];
					cachedMapping.CallNumber = mapping.CallNumber;
					cachedMapping.TypeMapping = mapping.TypeMapping;
					cachedMapping.JingleName = mapping.JingleName;
				}
				else
				{
					// The caller's object itself goes into the cache, so later changes the caller
					// makes to it show up in the cache.
					mappings.Insert(mapping);
					currentMappings_.TryAdd(mapping.Id, mapping);
				}
			}

			return Result.Ok();
		}

		public Result DeleteMapping(RingToneMapping mapping)
		{
			// An Id missing from the cache returns without touching the database.
			if (!currentMappings_.ContainsKey(mapping.Id))
			{
				return Result.Ok(false);
			}

			// The cache entry is removed before the database row. If Delete then fails, the row
			// stays in the file and comes back on the next Initialize.
			if (!currentMappings_.TryRemove(mapping.Id, out var _))
			{
				return Result.Ok();
			}

			using (var liteDatabase = GetLiteDatabase())
			{
				var mappings = liteDatabase.GetCollection<RingToneMapping>(RingtoneCollectionName);
				var deleteResult = mappings.Delete(mapping.Id);
				if (deleteResult == false)
				{
					Result.Fail($"Unable to delete item from local database");
				}
				else
				{
					Result.Ok();
				}
			}

			return Result.Ok();
		}

		public Result DeleteMapping(string callNumber)
		{
			// The mapping is found in the cache by call number, so an empty or unknown number
			// returns a failure.
			var findMappingResult = ReadMappingForNumber(callNumber);
			if (findMappingResult.IsSuccess)
			{
				return DeleteMapping(findMappingResult.Value);
			}
			return Result.Fail($"No mapping found for call number [{callNumber}].");
		}

		public Result<RingToneMapping> ReadMappingForNumber(string callNumber)
		{
			if (string.IsNullOrEmpty(callNumber))
			{
				return Result.Fail<RingToneMapping>($"The [{nameof(callNumber)}] parameter was empty.");
			}
			// This takes the first match in dictionary order. When several mappings share a
			// number, which one is returned is not fixed.
			var result = currentMappings_.Values.FirstOrDefault(x => x.CallNumber == callNumber);
			if (result == null)
			{
			return Result.Fail<RingToneMapping>($"No mapping found for [{callNumber}].");
			}

			return Result.Ok(result);
		}

		public Result<System.Collections.Generic.IReadOnlyCollection<RingToneMapping>> ReadMappings()
		{
			// An empty cache may only mean Initialize has not run yet, so the database is read
			// once before failing.
			if (currentMappings_.IsEmpty)
			{
				Initialize();
			}

			if (currentMappings_.IsEmpty)
			{
				return Result.Fail<System.Collections.Generic.IReadOnlyCollection<RingToneMapping>>("No mappings available in database");
			}

			// ToArray snapshots the values, so later cache changes do not alter the returned
			// collection, but the mapping objects themselves are shared.
			return Result.Ok((System.Collections.Generic.IReadOnlyCollection<RingToneMapping>) currentMappings_.Values.ToArray());
		}

		#endregion
	}
}
