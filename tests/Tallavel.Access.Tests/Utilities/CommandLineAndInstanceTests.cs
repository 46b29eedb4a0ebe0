/*
 * Checks command-line switch parsing and the single-instance handshake, in which a second
 * registration under the same name is refused and hands its arguments to the first one's callback.
 */
namespace Tallavel.Access.Tests.Utilities
{
    using System;
    using System.Threading;
    using Tallavel.Access.Utilities;
    using Tallavel.Access.Utilities.SingleInstance;
    using Xunit;

    public class CommandLineAndInstanceTests
    {
        [Fact]
        public void SwitchesAreReadWithEitherLeadAndAnyCase()
        {
            // Switches may start with "-" or "/" in any case. "czech" has no lead, so
            // EnableCzechLanguage stays false.
            var options = new CommandLineArguments(new[] { "-SOFT", "/skipUpdate", "czech", "-insecure" });

            Assert.True(options.EnableSoftwareRendering);
            Assert.True(options.SkipUpdateCheck);
            Assert.True(options.DisableSecureCommunication);
            Assert.False(options.EnableCzechLanguage);
            Assert.False(options.IgnoreAppLock);
        }

        [Fact]
        public void SecondInstanceHandsItsCommandLineToTheFirst()
        {
            // A unique name, so the test cannot meet an instance left from another run.
            var name = "tests-" + Guid.NewGuid().ToString("N");
            InstanceCallbackEventArgs received = null;
            using var signal = new ManualResetEventSlim();

            Assert.True(ApplicationInstanceManager.CreateSingleInstance(name, (s, e) => { received = e; signal.Set(); }, new string[0]));
            // The second call returns false and its own callback never runs. Its arguments go to
            // the first instance's callback.
            Assert.False(ApplicationInstanceManager.CreateSingleInstance(name, (s, e) => throw new InvalidOperationException(), new[] { "-soft", "-czech" }));

            // The handover arrives asynchronously, hence the wait on the signal.
            Assert.True(signal.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "-soft", "-czech" }, received.CommandLineArgs);
        }
    }
}
