/*
 * Checks a server for a different application build and installs it. CheckForUpdate validates the
 * server and local IPs, downloads an XML version document over HTTP, and AnalyzeVersionInformation
 * compares its version with the installed one and fills an AccessUpdate with the listed files; the
 * outcome is raised through UpdateCheckFinished. ApplyUpdate relies on that AccessUpdate: it
 * downloads each file to the temp directory, starts the recorded installer elevated and then
 * raises ShutdownRequested.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Tallavel.Access.Logging;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.Utilities;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Tallavel.Access.BusinessLogic.UpdateHandling
{
    internal class UpdateHandler : IUpdateHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Null until a check finds a differing version; ApplyUpdate and DownloadUpdateFiles read
        /// it, so they need a check that raised UpdateCheckFinished with true first.
        /// </summary>
        private AccessUpdate accessUpdate;

        public event EventHandler<Other.EventArgs<bool>> UpdateCheckFinished;

        public event EventHandler UpdateDownloadFailed;

        public event EventHandler ShutdownRequested;

        /// <summary>
        /// CurrentVersion passes false to GetApplicationVersion, while the installed version used
        /// for comparison passes true.
        /// </summary>
        public Version CurrentVersion => new Version(Utils.GetApplicationVersion(false));

        public Version AvailableVersion { get; private set; }

        /// <summary>
        /// As async void it cannot be awaited, and exceptions not caught here go to the
        /// synchronization context; results arrive only through UpdateCheckFinished.
        /// </summary>
        public async void CheckForUpdate(AppType appType, string serverIp, string localIp)
        {

            // An empty or unparsable server IP ends the check without raising UpdateCheckFinished,
            // so listeners get no answer.
            if (string.IsNullOrEmpty(serverIp) || !IPAddress.TryParse(serverIp, out var ip))
            {
                logger.Warn("Unable to check for update, server IP ('{0}') was empty or invalid", serverIp);
                return;
            }
            // A bad local IP is not fatal: IPAddress.Any makes BindableWebClient skip binding.
            if (string.IsNullOrEmpty(localIp) || !IPAddress.TryParse(localIp, out var localAdapter))
            {
                logger.Warn("Unable to parse the localIp address ('{0}') binding to any interface", localIp);
                localAdapter = IPAddress.Any;
            }
            // The parsed IP is inserted, so only literal addresses reach the URL; ServerAdmin
            // requests a different devtype.
            var versionUrl = $"http://{ip}/interface/startup.php?act=get&devtype=ASC_170";
            if (appType == AppType.ServerAdmin)
            {
                versionUrl = $"http://{ip}/interface/startup.php?act=get&devtype=ASHT_170";
            }

            // Set on the static property before any client exists, because every later request
            // reads it, including the downloads in ApplyUpdate.
            BindableWebClient.LocalIpAddress = localAdapter;

            logger.Info("Checking for update on server '{0}'", serverIp);
            byte[] result;
            using (var webClient = new BindableWebClient())
            {
                try
                {
                    result = await webClient.DownloadDataTaskAsync(versionUrl).ConfigureAwait(true);
                }
                catch (WebException e)
                {
                    logger.Warn(e, "Unable to load version information.");
                    OnUpdateCheckFinished(false);
                    return;
                }
            }

            if (result == null || !result.Any())
            {
                logger.Warn("Unable to load the version information from the server, assuming no update available.");
                OnUpdateCheckFinished(false);
                return;
            }

            // Parse failures report false; a missing version tag instead ends in
            // AnalyzeVersionInformation with no event at all.
            try
            {
                var content = Encoding.UTF8.GetString(result);
                using (Stream stream = new MemoryStream(result))
                {
                    AnalyzeVersionInformation(stream);
                }
            }
            catch (XmlException e)
            {
                logger.Warn(e, "Unable to parse downloaded update information.");
                OnUpdateCheckFinished(false);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Unable to parse downloaded update information.");
                OnUpdateCheckFinished(false);
            }
        }

        /// <summary>
        /// Stops without further events after a failed download, which DownloadUpdateFiles already
        /// reported through UpdateDownloadFailed; otherwise it blocks 5000 ms, starts the installer
        /// with the runas verb to ask for elevation, and requests shutdown even when no installer
        /// file was found.
        /// </summary>
        public async void ApplyUpdate()
        {
            if (!await DownloadUpdateFiles().ConfigureAwait(true))
            {
                return;
            }

            if (!string.IsNullOrEmpty(accessUpdate.Executable) && File.Exists(accessUpdate.Executable))
            {
                Thread.Sleep(5000);
                Process.Start(new ProcessStartInfo()
                {
                    Verb = "runas",
                    FileName = accessUpdate.Executable
                });
            }

            OnShutdownRequested();
        }

        protected virtual void OnUpdateCheckFinished(bool result) => UpdateCheckFinished?.Invoke(this, result);

        protected virtual void OnUpdateDownloadFailed() => UpdateDownloadFailed?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdownRequested() => ShutdownRequested?.Invoke(this, EventArgs.Empty);

        private void AnalyzeVersionInformation(Stream result)
        {
            // The Version constructor throws on a malformed string; CheckForUpdate's general catch
            // turns that into false.
            var installedVersion = new Version(Utils.GetApplicationVersion(true));
            var doc = XDocument.Load(result);

            // Only the first update element is used; First throws when there is none, which
            // CheckForUpdate reports as false, while a null root leads to the early return below.
            var updateTag = doc.Root?.Descendants("update").First();
            // Matched case-insensitively among all descendants of the update element; when none is
            // found the method returns without raising UpdateCheckFinished.
            var versionTag = updateTag?.Descendants().FirstOrDefault(xe => xe.Name.ToString().Equals("version", StringComparison.CurrentCultureIgnoreCase));
            if (versionTag == null)
            {
                return;
            }

            // Every uppercase "V" is removed before parsing, e.g. "V1.2.3" becomes "1.2.3"; a
            // lowercase "v" is left and makes the constructor throw.
            var newVersion = versionTag.Value.Contains("V") ? new Version(versionTag.Value.Replace("V", string.Empty).Trim()) : new Version(versionTag.Value);
            logger.Info("Server version: '{0}', installed version: '{1}'", newVersion, installedVersion);
            this.AvailableVersion = newVersion;

            // Any difference counts as an update, so a server version older than the installed one
            // is also offered.
            if (newVersion.Equals(installedVersion))
            {
                OnUpdateCheckFinished(false);
                return;
            }

            accessUpdate = new AccessUpdate(newVersion);
            foreach (var element in updateTag.Descendants())
            {
                // Only path elements are queued, and any path containing "dotNetFx" is skipped.
                if (!element.Name.ToString().Equals("path", StringComparison.CurrentCultureIgnoreCase) ||
                    element.Value.Contains("dotNetFx"))
                {
                    continue;
                }

                var fixedUpdate = element.Value;
                // "x.asc.msi" becomes "x.ASC.msi"; at most one of the two replacements runs, and
                // the ".asc." check comes first.
                if (fixedUpdate.Contains(".asc."))
                    fixedUpdate = fixedUpdate.Replace(".asc.", ".ASC.");
                else if (fixedUpdate.Contains(".asht."))
                    fixedUpdate = fixedUpdate.Replace(".asht.", ".ASHT.");
                accessUpdate.AddFile(fixedUpdate);
            }
            OnUpdateCheckFinished(true);
        }

        /// <summary>
        /// Drains accessUpdate one pair at a time with a 120 s timeout, saving each file to its
        /// temp path; the first WebException raises UpdateDownloadFailed and returns false, leaving
        /// later files undownloaded while the pairs already taken are gone from the queue.
        /// </summary>
        private async Task<bool> DownloadUpdateFiles()
        {
            using (var downClient = new BindableWebClient { Timeout = 120 })
            {
                while (true)
                {
                    var fileSet = accessUpdate.Next();
                    if (fileSet == null)
                    {
                        logger.Info("Download of all update files completed.");
                        break;
                    }
                    logger.Debug("Downloading '{0}'...", fileSet.Item1);
                    try
                    {
                        await downClient.DownloadFileTaskAsync(fileSet.Item1, fileSet.Item2).ConfigureAwait(true);
                    }
                    catch (WebException e)
                    {
                        logger.Error(e, "Unable to download the installer from the server.");
                        OnUpdateDownloadFailed();
                        return false;
                    }
                    logger.Debug("Download of '{0}' has been completed.", fileSet.Item2);
                }

                downClient.Dispose();

            }
            return true;
        }
    }
}
