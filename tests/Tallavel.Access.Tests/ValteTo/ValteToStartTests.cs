using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninject;
using Ninject.Extensions.Factory;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.ControlLibrary.Other;
using ValteTo;
using ValteTo.Other;
using Xunit;

namespace Tallavel.Access.Tests.ValteTo
{
    /// <summary>
    /// ValteTo's start: the kernel built as MasterKernelProvider builds it, loading the modules of the
    /// Tallavel.*.dll in the program folder (here the test output folder), and the services
    /// ValteToApplication and the main window take from it. MasterKernelProvider's AutoMapperModule is
    /// left out: 001's mapping profile names view models with WPF members, and WPF does not run here.
    /// 001's modules point its static KernelProvider at the kernel that loads them: each test builds its own
    /// kernel, and the tests that load 001's modules do not run side by side.
    /// </summary>
    [Collection("KernelProvider")]
    public class ValteToStartTests
    {
        private readonly IKernel Kernel = CreateKernel();

        static ValteToStartTests()
        {
            // The settings files go below the local application data folder.
            if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("tallavel-valteto-").FullName);
            }
        }

        private static IKernel CreateKernel()
        {
            var settings = new NinjectSettings
            {
                LoadExtensions = true,
                UseReflectionBasedInjection = true,
                // The Tallavel.*.dll of ValteTo's program folder: the test folder also holds the other
                // programs' assemblies, whose view modules bind windows.
                ExtensionSearchPatterns = new[] { "Ninject.Extensions.Logging.NLog4.dll" }.Concat(new[]
                {
                    "BusinessLogic", "Commons", "ControlLibrary", "DataPlugin", "FenlarioPlugin", "Localization",
                    "Logging", "SipPlugin", "Utilities", "VideoPlugin",
                }.Select(name => $"Tallavel.Access.{name}.dll")).ToArray(),
            };
            var kernel = new StandardKernel(settings);
            kernel.Load<FuncModule>();
            kernel.Load<AshtCoreModule>();
            return kernel;
        }

        [Fact]
        public void Start_takes_commons_and_settings_from_the_kernel_built_from_the_folder()
        {
            // As ValteToApplication's constructor does (its headset handler takes a WPF dispatcher).
            var commons = Kernel.Get<AppCommons>();
            commons.ApplicationType = AppType.Phone;
            var factory = Kernel.Get<IBusinessHandlerFactory>();
            var settings = factory.CreateSettingsHandler();
            settings.LoadAll();
            commons.KeepLocalFilesForDays = settings.UserSettings.LocalFilesHoldBackTime;

            foreach (var module in new[]
            {
                "Tallavel.Access.BusinessLogic.AccessBusinessLogicCoreModule", "Tallavel.Access.Commons.CommonsCoreModule",
                "Tallavel.Access.SipPlugin.NinjectCoreModule", "Tallavel.Access.DataPlugin.NinjectCoreModule",
                "Tallavel.Access.FenlarioPlugin.FenlarioPluginCoreModule", "AshtCoreModule",
            })
            {
                Assert.True(Kernel.HasModule(module), module);
            }

            // The main window takes the same commons and the settings the start loaded.
            Assert.Same(commons, Kernel.Get<AppCommons>());
            Assert.Same(settings, Kernel.Get<IBusinessHandlerFactory>().CreateSettingsHandler());
        }

        [Fact]
        public void Client_mode_handler_is_shared_and_reports_changes_only()
        {
            var handler = Kernel.Get<IClientModeHandler>();
            var views = new List<ClientView>();
            handler.ClientViewChangedEvent += (sender, e) => views.Add(e.NewClientView);

            handler.ClientView = ClientView.Widget;
            handler.ClientView = ClientView.Widget;
            handler.ClientView = ClientView.Native;

            Assert.Equal(new[] { ClientView.Widget, ClientView.Native }, views);
            Assert.Same(handler, Kernel.Get<IClientModeHandler>());
        }
    }
}
