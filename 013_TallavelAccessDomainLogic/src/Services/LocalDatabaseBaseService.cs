/*
 * Base class for services that persist to the local LiteDB file. It keeps the shared app and
 * session objects for subclasses. Each call to GetLiteDatabase opens a new database instance,
 * which the caller must dispose, as the using blocks in subclasses do.
 */
using System.IO;
using LiteDB;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Services
{
	internal abstract class LocalDatabaseBaseService : LoggingBase
	{
		protected LocalDatabaseBaseService(
			ILogger logger,
			AppCommons appCommons,
			SessionData sessionData) : base(logger)
		{
			AppCommons = appCommons;
			SessionData = sessionData;
		}

		protected AppCommons AppCommons { get; }
		protected SessionData SessionData { get; }

		protected LiteDatabase GetLiteDatabase()
		{
			// On a first start nothing has made the data folder yet, and LiteDB makes only the file.
			Directory.CreateDirectory(AppCommons.GetLocalDataFolder());

			// Direct mode opens the file for this instance alone. Upgrade lets LiteDB convert a
			// file written in an older format when it opens it.
			var connectionString = new ConnectionString
			{
				Filename = AppCommons.LocalDatabasePath,
				Connection = ConnectionType.Direct,
				Upgrade = true
			};

			return new LiteDatabase(connectionString);
		}
	}
}
