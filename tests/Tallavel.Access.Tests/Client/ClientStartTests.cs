namespace Tallavel.Access.Tests.Client
{
    using System;
    using System.IO;
    using System.Reflection;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using Tallavel.Access.Client.Handler;
    using Tallavel.Access.Client.ViewModels;
    using Tallavel.Access.ClientShared;
    using Tallavel.Access.ClientShared.Miscellaneous;
    using Tallavel.Access.ClientShared.Services;
    using Tallavel.Access.DomainLogic;
    using Tallavel.Access.DomainLogic.Handler;
    using Tallavel.Access.DomainLogic.Miscellaneous;
    using Tallavel.Access.DomainLogic.Services;
    using Tallavel.Access.VideoReceiverModule;
    using Tallavel.Access.WebSocketModule;
    using Tallavel.SIP.Client;
    using Xunit;

    /// <summary>
    /// The desk client's start (App.OnStartup) over the kernel ClientHelper.InitKernel composes, less
    /// the Dispatcher of the running WPF application and the views' module (its windows load only where
    /// the WPF runtime is), which no test has. The user's data folder is a folder of the test, not made
    /// beforehand.
    /// </summary>
    public class ClientStartTests : IDisposable
    {
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder_))
                Directory.Delete(folder_, true);
        }

        /// <summary>
        /// The modules in the order and with the guards of ClientHelper.InitKernel, but AshtViewNinjectModule;
        /// the user's data folder is the given folder.
        /// </summary>
        private static IKernel InitKernel(string dataFolder)
        {
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false, UseReflectionBasedInjection = false }, new NLogModule());
            kernel.Load(new FuncModule());
            kernel.Load(new AshtViewModelNinjectModule());
            kernel.Load(new ClientHandlerNinjectModule());
            kernel.Bind<ILogManagerHelper>().To<Tallavel.Access.Client.Miscellaneous.LogManagerHelperImplementation>();
            if (!kernel.HasModule("VideoReceiverNinjectModule"))
                kernel.Load(new VideoReceiverNinjectModule());
            if (!kernel.HasModule("WebSocketNInjectModule"))
                kernel.Load(new WebSocketNInjectModule());
            if (!kernel.HasModule("SipClientNinjectModule"))
                kernel.Load(new SipClientNinjectModule());
            if (!kernel.HasModule("ClientSharedNinjectModule"))
                kernel.Load(new ClientSharedNinjectModule());
            if (!kernel.HasModule("DomainLogicNinjectModule"))
                kernel.Load(new DomainLogicNinjectModule());
            typeof(AppCommons).GetField("localDataFolderPath_", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(kernel.Get<AppCommons>(), dataFolder);
            return kernel;
        }

        [Fact]
        public void FirstStartMakesTheDataFolderAndUpdatesTheDatabaseSchemaOnce()
        {
            var kernel = InitKernel(folder_);
            var appCommons = kernel.Get<AppCommons>();
            appCommons.AppType = AppType.Console;
            Assert.Equal("Tallavel ASHT 170", appCommons.ApplicationName);

            // App.ExecuteDatabaseSchemaUpdate runs before anything else has made the data folder.
            var schema = kernel.Get<IBusinessLogicServiceFactory>().CreateDatabaseSchemaUpdateService();
            Assert.True(schema.CheckIsUpdateRequired());
            Assert.True(schema.UpdateDatabaseSchema().IsSuccess);
            Assert.True(File.Exists(appCommons.LocalDatabasePath));
            Assert.False(InitKernel(folder_).Get<IBusinessLogicServiceFactory>().CreateDatabaseSchemaUpdateService().CheckIsUpdateRequired());

            // The rest of the start asks these factories for handlers and view models built on the
            // WPF Dispatcher (ISettingsHandler among them), which only Windows has.
            Assert.NotNull(kernel.Get<IHandlerFactory>());
            Assert.NotNull(kernel.Get<IClientHandlerFactory>());
            Assert.NotNull(kernel.Get<IAshtViewModelFactory>());
            Assert.NotNull(kernel.Get<ICommonsServiceFactory>().CreateSipLogRotateService());
        }
    }
}
