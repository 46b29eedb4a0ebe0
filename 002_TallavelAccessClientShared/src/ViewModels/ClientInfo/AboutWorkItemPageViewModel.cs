/*
 * Backs the About page: it shows the version, a release date and time taken from the file write
 * time of this assembly, and a product name chosen by app type, and it offers a command that
 * packages support data. The command asks the user for a target .zip and flushes the log manager.
 * It then copies the local data folder into a temporary folder, skipping .json files, and writes a
 * systemdata.txt report gathered through WMI, WPF system parameters and the audio device provider.
 * Finally it zips the folder to the chosen file and deletes the temporary copy. The copy-and-zip
 * work runs on a background task, and only failures are logged.
 */
using Ninject;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using Tallavel.Access.Utilities;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Localize = Tallavel.Access.ClientShared.Properties.Resources;

namespace Tallavel.Access.ClientShared.ViewModels.ClientInfo
{
    public sealed class AboutWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        /// <summary>
        /// Its GetLocalDataFolder gives the folder that the support command copies.
        /// </summary>
        private readonly AppCommons appCommons_;
        private readonly AudioDeviceProvider audioDeviceProvider_;
        private readonly ILogManagerHelper logManagerHelper_;
        /// <summary>
        /// Indexed by the power of 1024 that SizeSuffix computes: 0 is plain bytes and 8 is YB.
        /// </summary>
        private readonly string[] sizeSuffixes_ = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public AboutWorkItemPageViewModel(
            [Named("Ninject.Extensions.Logging.ILogger")] ILogger logger,
            [Named("Dispatcher pointing to MainWindow")] Dispatcher dispatcher,
            [Named("AppCommons")] AppCommons appCommons,
            [Named("AudioDeviceProvider")] AudioDeviceProvider audioDeviceProvider,
            [Named("LogManagerHelper")] ILogManagerHelper logManagerHelper)
            : base(logger, dispatcher)
        {
            appCommons_ = appCommons;
            GatherServiceDataCommand = new SmartRelayCommand(ExecuteGatherServiceDataCommand);

            // AppType.Service selects the concierge name, and every other app type gets the house
            // phone name; the value is fixed for the life of the instance.
            ProductName = appCommons.AppType.Equals(AppType.Service)
               ? "Access Software Concierge ASC 170"
               : "Access Software Haustelefon ASHT 170";

            audioDeviceProvider_ = audioDeviceProvider;
            logManagerHelper_ = logManagerHelper;
        }

        public string VersionInfo => "v " + Utils.GetApplicationVersion(false);

        /// <summary>
        /// Reads the write time of the executing assembly's file on every get, so it reflects when
        /// that file was last written rather than a stamped build date.
        /// </summary>
        public string DateOfRelease
        {
            get
            {
                var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                return fileInfo.LastWriteTime.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Uses the same file write time as DateOfRelease, formatted as a 24-hour clock.
        /// </summary>
        public string TimeOfRelease
        {
            get
            {
                var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                return fileInfo.LastWriteTime.ToString("HH:mm:ss", CultureInfo.CurrentCulture);
            }
        }

        public string ProductName { get; }

        public override string DisplayName => nameof(AboutWorkItemPageViewModel);

        public ICommand GatherServiceDataCommand { get; }

        /// <summary>
        /// The page holds no state that needs setting up or releasing, so both lifecycle hooks are
        /// empty.
        /// </summary>
        public override void PageOpening()
        {
        }

        public override void PageClosing(bool isShutDown = false)
        {
        }

        /// <summary>
        /// Creates every directory first so that File.Copy always finds its target folder, then
        /// copies files and overwrites any that exist. Target paths come from string replacement of
        /// sourcePath, so C:\Data\Logs\a.log with target T becomes T\Logs\a.log.
        /// </summary>
        private static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            // Now Create all of the directories
            _ = Directory.CreateDirectory(targetPath);
            foreach (var dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                _ = Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            // Copy all the files & Replaces any files with the same name
            foreach (var newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // The EndsWith check is ordinal-free and case-sensitive, so only names ending in
                // lowercase ".json" are left out of the package.
                if (!newPath.EndsWith(".json"))
                {
                    File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
                }
            }
        }

        private void ExecuteGatherServiceDataCommand()
        {
            var saveFile = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".zip",
                Filter = "ZIP (*.zip)|*.zip",
                AddExtension = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            // Flushes the logs before the dialog opens, so this happens even when the user
            // cancels.
            logManagerHelper_.FlushLogs();

            var result = saveFile.ShowDialog();
            // ShowDialog returns a nullable bool, and both false and null mean the user cancelled,
            // so nothing is written.
            if (result != true)
            {
                return;
            }

            var basePath = appCommons_.GetLocalDataFolder();
            // When the local data folder is missing, the command ends silently and no zip is
            // produced.
            if (!Directory.Exists(basePath))
            {
                return;
            }

            // Runs on a background task so the UI thread stays free. The task result is discarded,
            // and the OnlyOnFaulted continuation is the only place an exception from the copy,
            // report or zip step is observed and logged.
            _ = Task.Factory.StartNew(() =>
            {
                Logger.Info("Writing support information file to.");

                // Uses a fixed folder name under the user's temp path, so every run writes into
                // the same place.
                var tempPath = Path.Combine(Path.GetTempPath(), "SSS");

                // Now Create all of the directories
                CopyFilesRecursively(basePath, tempPath);

                // System data
                WriteSystemData(tempPath);

                // ZipFile.CreateFromDirectory throws when the destination file exists, so an
                // existing file the user chose to replace is deleted first.
                if (File.Exists(saveFile.FileName))
                {
                    File.Delete(saveFile.FileName);
                }

                ZipFile.CreateFromDirectory(tempPath, saveFile.FileName);

                // Reached only when zipping succeeded; if an earlier step throws, the temporary
                // copy stays on disk.
                Directory.Delete(tempPath, true);
            }).ContinueWith(
                t => Logger.Error(t.Exception, "Writing support information file failed."),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Builds the report section by section. Each WMI query may return several instances, and
        /// each instance gets its own block of lines, so two GPUs give two Name/RAM/Driver groups.
        /// The text is written to systemdata.txt in tmpFolder, and File.WriteAllText replaces any
        /// existing file.
        /// </summary>
        private void WriteSystemData(string tmpFolder)
        {
            // A negative value is formatted as its magnitude with a leading minus sign. Zero is
            // special-cased because Math.Log(0) is negative infinity. The magnitude is the floor
            // of the base-1024 log, and the value is divided by 1024^mag using a shift of mag*10
            // bits. For example, 1536 gives mag 1 and 1536/1024 = 1.5, so the result is "1.5 KB".
            string SizeSuffix(long value)
            {
                if (value < 0)
                {
                    return "-" + SizeSuffix(-value);
                }

                if (value == 0)
                {
                    return "0.0 bytes";
                }

                var mag = (int)Math.Log(value, 1024);
                var adjustedSize = (decimal)value / (1L << (mag * 10));
                // The n1 format gives one decimal with group separators in the current culture, so
                // the decimal mark may be a comma.
                return string.Format("{0:n1} {1}", adjustedSize, sizeSuffixes_[mag]);
            }

            var systemData = new StringBuilder();
            _ = systemData.AppendLine("Information :: Hardware ::");

            // CPU
            _ = systemData.AppendLine("CPU    :: ");
            // Each searcher runs a WMI query and is disposed by its using block once its rows are
            // read.
            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
            {
                foreach (var item in searcher.Get())
                {
                    _ = systemData.AppendLine($"          Name           :: {item["Name"]}");
                    _ = systemData.AppendLine($"          MaxSpeed       :: {item["MaxClockSpeed"]}");
                    _ = systemData.AppendLine($"          CurrentSpeed   :: {item["CurrentClockSpeed"]}");
                }
            }

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            // GPU
            _ = systemData.AppendLine("GPU    :: ");
            using (var searcher = new ManagementObjectSearcher("select * from Win32_VideoController"))
            {
                foreach (var item in searcher.Get())
                {
                    _ = systemData.AppendLine($"          Name           :: {item["Name"]}");
                    // AdapterRAM is converted through double and then truncated to long before
                    // formatting.
                    _ = systemData.AppendLine("          RAM            :: " + SizeSuffix((long)Convert.ToDouble(item["AdapterRAM"])));
                    _ = systemData.AppendLine($"          Driver Version :: {item["DriverVersion"]}");
                }
            }

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            // Display
            _ = systemData.AppendLine("Display:: ");
            // WPF's PrimaryScreenWidth and PrimaryScreenHeight are in device-independent units, so
            // they can differ from the physical pixel count when display scaling is active.
            _ = systemData.AppendLine($"          Size           :: {SystemParameters.PrimaryScreenWidth}x{SystemParameters.PrimaryScreenHeight}");

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            // RAM
            _ = systemData.AppendLine("RAM    :: ");
            using (var searcher = new ManagementObjectSearcher("Select * From Win32_ComputerSystem"))
            {
                foreach (var item in searcher.Get())
                {
                    var physicalMemory = Convert.ToDouble(item["TotalPhysicalMemory"]);
                    _ = systemData.AppendLine("          Installed RAM  :: " + SizeSuffix((long)physicalMemory));
                }
            }

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            // NIC
            _ = systemData.AppendLine("NIC    :: ");
            // Only adapters with IP enabled are listed. IPAddress is a string array, so every
            // address on an adapter, IPv4 or IPv6, gets its own line.
            using (var searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'"))
            {
                foreach (var item in searcher.Get())
                {
                    _ = systemData.AppendLine($"          Name           :: {item["Description"]}");
                    foreach (var element in (string[])item["IPAddress"])
                    {
                        _ = systemData.AppendLine("          IP             :: " + element);
                    }
                }
            }

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            _ = systemData.AppendLine("Audio  :: ");
            _ = systemData.AppendLine("Audio  ::  Communication  ::  Render  ::");
            // Lists three device groups from the audio provider in a fixed order: communication
            // render, communication capture, then playback.
            foreach (var item in audioDeviceProvider_.RetrieveCommunicationRenderDeviceList())
            {
                _ = systemData.AppendLine("          Name           ::  " + item.DisplayName);
            }

            _ = systemData.AppendLine(string.Empty);

            _ = systemData.AppendLine("Audio  ::  Communication  ::  Capture  ::");

            foreach (var item in audioDeviceProvider_.RetrieveCommunicationCaptureDeviceList())
            {
                _ = systemData.AppendLine("          Name           ::  " + item.DisplayName);
            }

            _ = systemData.AppendLine(string.Empty);

            _ = systemData.AppendLine("Audio  ::  Sounds  ::  Render  ::");
            foreach (var item in audioDeviceProvider_.RetrievePlaybackAudioDeviceList())
            {
                _ = systemData.AppendLine("          Name           ::  " + item.DisplayName);
            }

            _ = systemData.AppendLine(string.Empty);
            _ = systemData.AppendLine(string.Empty);

            _ = systemData.AppendLine("Information :: Software ::");
            using (var searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
            {
                foreach (var os in searcher.Get())
                {
                    _ = systemData.AppendLine($"          Name           :: {os["Caption"]}");
                    _ = systemData.AppendLine($"          Version        :: {os["Version"]}");
                }
            }

            _ = systemData.AppendLine($"          .NET version   :: {Environment.Version}");
            _ = systemData.AppendLine("          NetBios name   :: " + Environment.MachineName);
            // Takes the file version of the entry assembly, the started executable, whereas the
            // release date and time above come from the executing assembly, this library.
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            _ = systemData.AppendLine("          App version    :: " + fileVersion.FileVersion);

            File.WriteAllText(Path.Combine(tmpFolder, "systemdata.txt"), systemData.ToString());
        }
    }
}
