namespace Tallavel.Access.Tests.OldSip
{
    using System;
    using System.Threading;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using Tallavel.Access.FenlarioPlugin;
    using Xunit;

    /// <summary>
    /// The headset connector composed from its Ninject module and started as the business logic's
    /// HeadsetHandler does, over the headset SDK stand-in, which has no headset attached.
    /// </summary>
    public class FenlarioConnectorTests
    {
        [Fact]
        public void FirstScanFindsNoHeadset()
        {
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new FuncModule());
            kernel.Load(new FenlarioPluginCoreModule());

            var connector = kernel.Get<IFenlarioConnectorFactory>().CreateFenlarioConnector("TEST_APP_ID");
            var scanned = new ManualResetEventSlim();
            connector.AvailableFenlarioDevicesChanged += (s, e) => scanned.Set();
            if (connector.IsJisAvailable)
                connector.Init(Guid.NewGuid(), "tests");

            Assert.True(scanned.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(connector.IsJdsAvailable);
            Assert.Empty(connector.AvailableFenlarioDevices);
            Assert.Null(connector.FenlarioDevice);
            Assert.False(connector.IsDeviceOffHook);
        }
    }
}
