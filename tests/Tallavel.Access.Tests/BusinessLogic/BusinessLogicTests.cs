/*
 * Exercises the business logic through a Ninject kernel holding NLogModule and
 * AccessBusinessLogicCoreModule. It covers saved settings, favorites, ring tone mappings, the
 * timeout service and the update check. All tests of the class share one temporary data folder,
 * which the static constructor picks before any kernel exists. Each test gets its own kernel and a
 * random EntityId. Events are awaited through BlockingCollection or TaskCompletionSource with
 * timeouts, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AccessServerHost = AccessServer.AccessServerHost;
using Ninject;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.BusinessLogic.UpdateHandling;
using Tallavel.Access.Utilities;
using Xunit;

namespace Tallavel.Access.Tests.BusinessLogic
{
    /// <summary>The older business logic (001) composed through its module, as ValteTo's kernel scan loads it.</summary>
    [Collection("KernelProvider")]
    public sealed class BusinessLogicTests
    {
        private readonly StandardKernel kernel_;
        private readonly AppCommons commons_;

        /// <summary>
        /// Runs once before the first instance, so the variable is set before any service looks up
        /// its data folder. On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so every
        /// test of the class writes below this one new folder.
        /// </summary>
        static BusinessLogicTests()
        {
            // The settings files and the local database go below the local application data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("tallavel-old-").FullName);
        }

        public BusinessLogicTests()
        {
            // LoadExtensions = false stops Ninject from scanning for extension assemblies, so the
            // kernel holds just the modules given here and below.
            kernel_ = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel_.Load(new AccessBusinessLogicCoreModule());
            commons_ = kernel_.Get<AppCommons>();
            // A fresh 32-digit hex id per test gives each test its own user. Per-user data such as
            // favorites and unique mappings then stays apart in the shared folder.
            commons_.EntityId = Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void Settings_are_saved_with_the_password_encrypted_and_loaded_back()
        {
            var settings = kernel_.Get<ISettingsHandler>();
            var account = settings.ApplicationSettings.Accounts.Single(a => a.Master);
            account.User = "flat7";
            account.ClearPassword = "pw7";
            settings.Save(AvailableSetting.Application);

            // The saved file is read as plain text to check that the clear password does not
            // appear in it.
            var file = File.ReadAllText(Path.Combine(Globals.GetLocalDataFolder(commons_.ApplicationType), "ApplicationSettings.json"));
            Assert.DoesNotContain("pw7", file);

            // Overwriting the in-memory value first proves that Load takes the password back from
            // the file rather than keeping the old object.
            account.ClearPassword = "changed";
            settings.Load(AvailableSetting.Application);
            Assert.Equal("pw7", settings.ApplicationSettings.Accounts.Single(a => a.Master).ClearPassword);
        }

        [Fact]
        public void Missing_audio_settings_without_a_sound_device_turn_ring_tones_and_jingles_off()
        {
            var settings = kernel_.Get<ISettingsHandler>();
            // Without the file, Load builds the audio settings from defaults. The assertions
            // expect no render device and both ring tone and jingles off.
            File.Delete(Path.Combine(Globals.GetLocalDataFolder(commons_.ApplicationType), "AudioSettings.json"));

            settings.Load(AvailableSetting.Audio);

            Assert.Null(settings.AudioSettings.RenderDevice);
            Assert.False(settings.AudioSettings.EnableRingtone || settings.AudioSettings.EnableJingles);
        }

        [Fact]
        public void Favorites_are_stored_per_user()
        {
            var favorites = kernel_.Get<IFavoriteHandler>();
            favorites.AddFavorite("2_door1", FavoriteItemType.Automation);
            Assert.True(favorites.IsFavorite("2_door1"));

            var owner = commons_.EntityId;
            // Another EntityId sees no favorite under the same key. The owner is restored before
            // RemoveFavorite so the removal acts on the owner's entry.
            commons_.EntityId = "someone else";
            Assert.False(favorites.IsFavorite("2_door1"));

            commons_.EntityId = owner;
            favorites.RemoveFavorite("2_door1");
            Assert.False(favorites.IsFavorite("2_door1"));
        }

        [Fact]
        public void Ring_tone_mappings_start_with_the_defaults_and_keep_added_ones()
        {
            var ringTones = kernel_.Get<IRingtoneHandler>();
            ringTones.LoadMappings();
            // Six defaults are stored; the concierge, external and favourite ones are not loaded.
            Assert.Equal(new[] { Mapping.Door, Mapping.StoreyCall, Mapping.Internal }, ringTones.SystemMappings.Select(m => m.Mapping).OrderBy(m => m));
            Assert.Empty(ringTones.UniqueMappings);

            var unique = new RingtoneMappingViewModel { Id = Guid.NewGuid(), Mapping = Mapping.Unique, Number = "17", KeyName = "Marimba", Owner = commons_.EntityId };
            ringTones.AddMapping(unique);
            // Reloading after AddMapping shows that the mapping was stored, not just kept in
            // memory.
            ringTones.LoadMappings();
            Assert.Equal("17", ringTones.UniqueMappings.Single().Number);

            ringTones.RemoveMapping(unique);
            ringTones.LoadMappings();
            Assert.Empty(ringTones.UniqueMappings);
        }

        [Fact]
        public void Ring_tones_shipped_in_the_output_folder_serve_the_default_mappings()
        {
            var ringTones = kernel_.Get<IRingtoneHandler>();
            ringTones.LoadRingTones();
            ringTones.LoadMappings();
            // Door and storey calls ring "Suitcase 1", internal calls "Glockenspiel".
            Assert.All(ringTones.SystemMappings, m => Assert.Contains(m.KeyName, ringTones.AvailableRingTones));
        }

        [Fact]
        public void Timeout_fires_once_for_items_still_waiting()
        {
            var timeouts = kernel_.Get<ITimeoutService>();
            var reached = new BlockingCollection<TimeoutReachedEventArgs>();
            timeouts.TimeoutReached += (_, e) => reached.Add(e);

            // The first argument and the key form the event key, so 1 and "S1/door1" arrive as
            // "1_S1/door1". With a timeout of 0, the event is expected within the 2 s wait below.
            timeouts.AddItem(1, "S1/door1", true, 0);
            timeouts.AddItem(1, "S1/light1", true, 0);
            timeouts.Remove(1, "S1/light1");

            Assert.True(reached.TryTake(out var first, 2000));
            Assert.Equal(("1_S1/door1", (object)true), (first.Key, first.Value));
            // A further 300 ms with nothing taken checks that door1 fired once and the removed
            // light1 never did.
            Assert.False(reached.TryTake(out _, 300));
        }

        [Fact]
        public void Timeout_reset_keeps_only_the_relogon()
        {
            var timeouts = kernel_.Get<ITimeoutService>();
            var reached = new BlockingCollection<TimeoutReachedEventArgs>();
            timeouts.TimeoutReached += (_, e) => reached.Add(e);

            // The relogon item uses int.MaxValue, a null value and the SystemReLogOn type. Reset
            // drops the door item but keeps this one, which then fires alone.
            timeouts.AddItem(int.MaxValue, "session", null, 100, TimeoutItemType.SystemReLogOn);
            timeouts.AddItem(1, "S1/door1", true, 100);
            timeouts.Reset();

            Assert.True(reached.TryTake(out var only, 2000));
            Assert.Equal(TimeoutItemType.SystemReLogOn, only.ItemType);
            Assert.False(reached.TryTake(out _, 300));
        }

        [Fact]
        public async Task Update_check_asks_the_server_for_the_program_type()
        {
            var installed = Utils.GetApplicationVersion(true);
            // The $$ raw string keeps single braces as JSON text and treats only {{installed}} as
            // a hole. So ASC_170 carries the installed version, while ASHT_170 offers 99.1.2.
            var seed = $$"""
                { "updates": { "ASHT_170": { "version": "V 99.1.2", "files": [ { "name": "Setup.ASHT.msi", "content": "AA==" } ] },
                               "ASC_170": { "version": "V {{installed}}", "files": [] } } }
                """;
            await using var server = await AccessServerHost.StartAsync(seed);
            var update = kernel_.Get<IUpdateHandler>();

            // The update page is asked on port 80 of the server address; the request goes through
            // the stand-in server on its free port as an HTTP proxy.
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{server.Port}");
            try
            {
                // The assertions expect Phone to be checked against the newer ASHT_170 and
                // Concierge against ASC_170.
                Assert.True(await CheckForUpdate(update, AppType.Phone));
                Assert.Equal(new Version(99, 1, 2), update.AvailableVersion);

                Assert.False(await CheckForUpdate(update, AppType.Concierge));
            }
            finally
            {
                // DefaultWebProxy is process-wide, so it is restored even when an assertion fails.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>
        /// Turns the event-based check into a task. It subscribes first, starts the check and waits
        /// at most 10 s; WaitAsync throws TimeoutException otherwise. It then unsubscribes so
        /// handlers do not pile up on the same handler instance.
        /// </summary>
        private static async Task<bool> CheckForUpdate(IUpdateHandler update, AppType appType)
        {
            var finished = new TaskCompletionSource<bool>();
            EventHandler<EventArgs<bool>> handler = (_, e) => finished.TrySetResult(e.Value);
            update.UpdateCheckFinished += handler;
            update.CheckForUpdate(appType, "127.0.0.1", string.Empty);
            var result = await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));
            update.UpdateCheckFinished -= handler;
            return result;
        }
    }
}
