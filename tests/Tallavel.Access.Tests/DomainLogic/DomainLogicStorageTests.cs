/*
 * Exercises the local storage services against a real database file in a temporary folder created
 * for each test. Start builds a fresh kernel over that folder and signs in an entity, so every
 * service taken from it begins with empty caches. A later Start in the same test can see only what
 * the earlier services wrote to the file. Each test writes through one set of services, starts
 * again, and asserts what persisted: overwrites, deletions, failures on empty input, and
 * separation between entities.
 */
using System;
using System.IO;
using System.Reflection;
using Ninject;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.DomainLogic;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.CameraDataStorageService;
using Tallavel.Access.WebSocketModule.Services.Common;
using Xunit;

namespace Tallavel.Access.Tests.DomainLogic
{
    /// <summary>
    /// The local database services (LiteDB "TallavelAccess.db" in the user's data folder). Each
    /// Start() stands for a program start: a fresh kernel, empty caches, only the file remains.
    /// </summary>
    public class DomainLogicStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named folder
        /// and shares no database file with another test or an earlier run.
        /// </summary>
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "domainlogic-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The folder must exist before any service opens its database file in it.
        /// </summary>
        public DomainLogicStorageTests() => Directory.CreateDirectory(folder_);

        /// <summary>
        /// Recursive, so the database file the services created is removed along with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(folder_, true);

        /// <summary>
        /// Composed as the programs do: the logging module and DomainLogicNinjectModule, whose
        /// sub-modules bind the services; the user's local data folder is the given folder.
        /// </summary>
        internal static IKernel Kernel(string dataFolder)
        {
            // With extension loading off, only NLogModule and the modules loaded below are bound.
            // NLogModule supplies the loggers the services inject.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new DomainLogicNinjectModule());
            // The private field is set through reflection. Services see this folder only if they
            // receive this same AppCommons instance, so the field must be written before any
            // storage service is resolved. If the field is renamed, GetField returns null and this
            // line throws.
            typeof(AppCommons).GetField("localDataFolderPath_", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(kernel.Get<AppCommons>(), dataFolder);
            return kernel;
        }

        /// <summary>
        /// Rows belong to the signed-in entity, which the session handler takes from the log-on.
        /// </summary>
        private IBusinessLogicServiceFactory Start(string entityId = "42")
        {
            // Each call builds a new kernel, so no in-memory state from an earlier Start can make
            // an assertion pass.
            var kernel = Kernel(folder_);
            // The entity id set here scopes the rows the storage services read and write. The
            // default "42" matches the owner passed to RingToneMapping in the tests below.
            kernel.Get<SessionData>().Update(new ClientInfo("test") { EntityId = entityId });
            return kernel.Get<IBusinessLogicServiceFactory>();
        }

        [Fact]
        public void Favorites_survive_a_restart()
        {
            var favorites = Start().CreateFavoritesStorageService();
            favorites.Initialize();
            favorites.AddToFavorites("srv/1/presence");
            favorites.AddToFavorites("srv/2/presence");
            // Removing an entry after adding it shows that deletions reach the file too, not only
            // additions.
            favorites.RemoveFromFavorites("srv/2/presence");

            var restarted = Start().CreateFavoritesStorageService();
            restarted.Initialize();
            Assert.True(restarted.CheckIsFavorite("srv/1/presence").Value);
            Assert.False(restarted.CheckIsFavorite("srv/2/presence").Value);
            // Entity "43" reads the same file but sees none of entity 42's favorites.
            var otherUser = Start("43").CreateFavoritesStorageService();
            otherUser.Initialize();
            Assert.False(otherUser.CheckIsFavorite("srv/1/presence").Value);
        }

        [Fact]
        public void Camera_data_survives_a_restart_and_deleted_items_do_not()
        {
            var cameras = Start().CreateCameraDataStorageService();
            cameras.Initialize();
            Assert.True(cameras.TryCreateCameraDataItem(new CameraDataItem { CameraKey = "cam1", ScanIndex = 2 }));
            Assert.True(cameras.TryGetCameraDataItem("cam1", out var first));
            // Clearing IsObserved and updating checks that TryUpdateCameraDataItem writes through
            // to the file.
            first.IsObserved = false;
            Assert.True(cameras.TryUpdateCameraDataItem(first));
            Assert.True(cameras.TryCreateCameraDataItem(new CameraDataItem { CameraKey = "cam2" }));
            Assert.True(cameras.TryGetCameraDataItem("cam2", out var second));
            Assert.True(cameras.TryDeleteCameraDataItem(second));
            // The deleted item is already gone before any restart.
            Assert.False(cameras.TryGetCameraDataItem("cam2", out _));

            var restarted = Start().CreateCameraDataStorageService();
            restarted.Initialize();
            Assert.True(restarted.TryGetCameraDataItem("cam1", out var loaded));
            // IsScanned was never set here, yet it reads back as true. ScanIndex keeps the 2 it
            // was created with, and UpdateRequired is false after loading.
            Assert.Equal((false, true, 2), (loaded.IsObserved, loaded.IsScanned, loaded.ScanIndex));
            Assert.False(loaded.UpdateRequired);
            Assert.False(restarted.TryGetCameraDataItem("cam2", out _));
        }

        [Fact]
        public void Call_rerouting_keeps_the_last_value_per_address()
        {
            var store = Start().CreateCallReroutingStorageService();
            // Each store for the same address overwrites the one before it, so only the second
            // value remains.
            Assert.True(store.StoreCallReroutingValue("srv/7/redir", "srv/8,0,false").IsSuccess);
            Assert.True(store.StoreCallReroutingValue("srv/7/redir", "0301234,15,true").IsSuccess);
            // An empty value is refused and leaves the earlier value in place, as the read after
            // the restart shows.
            Assert.True(store.StoreCallReroutingValue("srv/7/redir", "").IsFailure);

            var restarted = Start().CreateCallReroutingStorageService();
            Assert.Equal("0301234,15,true", restarted.RetrieveCallReroutingValue("srv/7/redir").Value);
            restarted.DeleteCallReroutingValue("srv/7/redir");
            // The deletion persists: a third start finds nothing and reports a failure.
            Assert.True(Start().CreateCallReroutingStorageService().RetrieveCallReroutingValue("srv/7/redir").IsFailure);
        }

        [Fact]
        public void Ring_tone_mappings_survive_a_restart_one_per_call_number()
        {
            var ringTones = Start().CreateRingToneMappingStorageService();
            ringTones.Initialize();
            Assert.True(ringTones.AddOrUpdateMapping(new RingToneMapping("42", "0301234", "Glockenspiel")).IsSuccess);
            // A second mapping for 0301234 replaces the first instead of adding a row.
            Assert.True(ringTones.AddOrUpdateMapping(new RingToneMapping("42", "0301234", "Suitcase 1")).IsSuccess);
            Assert.True(ringTones.AddOrUpdateMapping(new RingToneMapping("42", RingToneTypeMapping.Door, "Suitcase 1")).IsSuccess);
            // An empty call number is refused, so the restart finds two rows: 0301234 and Door.
            Assert.True(ringTones.AddOrUpdateMapping(new RingToneMapping("42", "", "Glockenspiel")).IsFailure);

            var restarted = Start().CreateRingToneMappingStorageService();
            restarted.Initialize();
            Assert.Equal("Suitcase 1", restarted.ReadMappingForNumber("0301234").Value.JingleName);
            Assert.Equal(2, restarted.ReadMappings().Value.Count);
        }

        [Fact]
        public void Ring_tone_mapping_updated_by_id_is_found_under_its_new_number()
        {
            var ringTones = Start().CreateRingToneMappingStorageService();
            ringTones.Initialize();
            var stored = new RingToneMapping("42", "0301234", "Glockenspiel");
            Assert.True(ringTones.AddOrUpdateMapping(stored).IsSuccess);

            // The same Id with a different number updates the existing row. A lookup by the new
            // number then returns the original Id.
            Assert.True(ringTones.AddOrUpdateMapping(new RingToneMapping("42", "0305678", "Glockenspiel") { Id = stored.Id }).IsSuccess);
            Assert.Equal(stored.Id, ringTones.ReadMappingForNumber("0305678").Value.Id);
        }

        [Fact]
        public void Journal_view_time_survives_a_restart()
        {
            var tracker = Start().CreateIJournalViewTrackerService();
            tracker.Initialize();
            tracker.UpdateCallDetailRecordTimeStamp();

            var restarted = Start().CreateIJournalViewTrackerService();
            restarted.Initialize();
            // The one-minute window allows for a slow run. Only the call record stamp was updated,
            // so the voicemail stamp still reads DateTime.MinValue.
            Assert.InRange(restarted.CallDetailRecordTimeStamp, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(DateTime.MinValue, restarted.VoiceMailRecordTimeStamp);
        }

        [Fact]
        public void Schema_update_starts_an_old_database_afresh_once()
        {
            var services = Start();
            var favorites = services.CreateFavoritesStorageService();
            favorites.Initialize();
            favorites.AddToFavorites("srv/1/presence");
            var schema = services.CreateDatabaseSchemaUpdateService();

            // A database created by this very run still reports that an update is required.
            Assert.True(schema.CheckIsUpdateRequired());
            Assert.True(schema.UpdateDatabaseSchema().IsSuccess);
            Assert.False(schema.CheckIsUpdateRequired());
            var restarted = Start().CreateFavoritesStorageService();
            restarted.Initialize();
            // After the update the check turns false, and the favorite written before it is gone:
            // the update starts the database afresh rather than carrying data over.
            Assert.False(restarted.CheckIsFavorite("srv/1/presence").Value);
        }
    }
}
