using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Utilities;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Services.ApplicationUpdateService
{
  /// <summary>
  /// Asks the Access server which client version it distributes: HTTP GET
  /// http://&lt;server&gt;/interface/startup.php?act=get&amp;devtype=ASHT_170 (ASC_170 for the concierge),
  /// answered with XML &lt;…&gt;&lt;update&gt;&lt;version&gt;V x.y.z&lt;/version&gt;&lt;path&gt;…=file&lt;/path&gt;….
  /// Another version than the installed one is an update; ApplyUpdate downloads its files to the
  /// temporary folder, starts the installer (.msi or .exe) elevated and asks for a shutdown.
  /// A server that cannot be reached fails the check; a server that answers without usable update
  /// information offers no update.
  /// </summary>
  internal class ApplicationUpdateServiceImplementation : LoggingBase, IApplicationUpdateService
  {
    private static readonly TimeSpan CheckTimeout    = TimeSpan.FromSeconds(15);
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromSeconds(120);

    private readonly AppCommons   appCommons_;
    /// <summary>
    /// The download addresses of the files of the update found by the last check.
    /// </summary>
    private readonly List<string> updateFiles_ = new List<string>();

    public ApplicationUpdateServiceImplementation(ILogger loggerParam, AppCommons appCommons)
      : base(loggerParam)
    {
      appCommons_ = appCommons;
    }

    public event EventHandler<UpdateCheckCompletedEventArgs> UpdateCheckCompleted;
    public event EventHandler                                UpdateDownloadFailed;
    public event EventHandler                                ShutdownRequested;

    public Version AvailableVersion { get; private set; }

    public async void CheckForUpdate(IPAddress serverIp)
    {
      updateFiles_.Clear();

      if (serverIp == null || serverIp.Equals(IPAddress.None) || serverIp.Equals(IPAddress.Any) || serverIp.Equals(IPAddress.IPv6None) || serverIp.Equals(IPAddress.IPv6Any))
      {
        Logger.Warn("Unable to check for update, server address ('{0}') was empty or invalid", serverIp);
        OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs.Create(false, true));
        return;
      }

      var host       = serverIp.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{serverIp}]" : $"{serverIp}";
      var deviceType = appCommons_.AppType == AppType.Asht ? "ASHT_170" : "ASC_170";
      var requestUri = $"http://{host}/interface/startup.php?act=get&devtype={deviceType}";

      Logger.Info("Checking for update on server '{0}'", serverIp);
      string content;
      try
      {
        using (var client = new HttpClient { Timeout = CheckTimeout })
        using (var response = await client.GetAsync(requestUri).ConfigureAwait(true))
        {
          if (!response.IsSuccessStatusCode)
          {
            Logger.Warn("The server answered the update check with '{0}', assuming no update available.", response.StatusCode);
            OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs.Create(false));
            return;
          }

          content = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
        }
      }
      catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
      {
        Logger.Warn(e, "Unable to load version information.");
        OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs.Create(false, true));
        return;
      }

      var updateAvailable = false;
      try
      {
        updateAvailable = ReadUpdateInformation(content);
      }
      catch (Exception e) when (e is XmlException || e is ArgumentException || e is FormatException || e is OverflowException)
      {
        Logger.Warn(e, "Unable to parse downloaded update information, assuming no update available.");
      }

      OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs.Create(updateAvailable));
    }

    public async void ApplyUpdate()
    {
      if (!updateFiles_.Any())
      {
        Logger.Warn("No update to apply, the last check found none.");
        return;
      }

      string executable = null;
      using (var client = new HttpClient { Timeout = DownloadTimeout })
      {
        foreach (var serverFile in updateFiles_.ToArray())
        {
          // The server names the file after the last '=' of its download address.
          var fileName  = Path.GetFileName(Uri.UnescapeDataString(serverFile.Substring(serverFile.LastIndexOf('=') + 1)));
          var localFile = Path.Combine(Path.GetTempPath(), fileName);
          Logger.Debug("Downloading '{0}'...", serverFile);
          try
          {
            var data = await client.GetByteArrayAsync(serverFile).ConfigureAwait(true);
            await File.WriteAllBytesAsync(localFile, data).ConfigureAwait(true);
          }
          catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException || e is UnauthorizedAccessException)
          {
            Logger.Error(e, "Unable to download the installer from the server.");
            OnUpdateDownloadFailed();
            return;
          }

          Logger.Debug("Download of '{0}' has been completed.", localFile);
          var extension = Path.GetExtension(fileName);
          if (extension.Equals(".msi", StringComparison.OrdinalIgnoreCase) || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase))
          {
            executable = localFile;
          }
        }
      }

      Logger.Info("Download of all update files completed.");
      if (executable != null)
      {
        try
        {
          Process.Start(new ProcessStartInfo { FileName = executable, Verb = "runas", UseShellExecute = true });
        }
        catch (Win32Exception e)
        {
          // E.g. the elevation was declined; the user may try again or reject the update.
          Logger.Error(e, "Unable to start the installer '{0}'.", executable);
          OnUpdateDownloadFailed();
          return;
        }
      }

      OnShutdownRequested();
    }

    protected virtual void OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs e) => UpdateCheckCompleted?.Invoke(this, e);

    protected virtual void OnUpdateDownloadFailed() => UpdateDownloadFailed?.Invoke(this, EventArgs.Empty);

    protected virtual void OnShutdownRequested() => ShutdownRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// True when the answer names another version than the installed one; its files are kept for
    /// ApplyUpdate. Versions compare with missing parts as zero, so "V 1.2.3" matches 1.2.3.0.
    /// </summary>
    private bool ReadUpdateInformation(string content)
    {
      var document  = XDocument.Parse(content);
      var updateTag = document.Root?.DescendantsAndSelf("update").FirstOrDefault();
      var versionTag = updateTag?.Descendants().FirstOrDefault(element => element.Name.LocalName.Equals("version", StringComparison.OrdinalIgnoreCase));
      if (versionTag == null)
      {
        Logger.Warn("The update information names no version, assuming no update available.");
        return false;
      }

      var availableVersion = Normalize(Version.Parse(versionTag.Value.Replace("V", string.Empty).Trim()));
      var installedVersion = Normalize(Version.Parse(Utils.GetApplicationVersion(true)));
      AvailableVersion = availableVersion;
      Logger.Info("Server version: '{0}', installed version: '{1}'", availableVersion, installedVersion);

      if (availableVersion.Equals(installedVersion))
      {
        return false;
      }

      foreach (var pathTag in updateTag.Descendants().Where(element => element.Name.LocalName.Equals("path", StringComparison.OrdinalIgnoreCase)))
      {
        // The .NET framework installer that may come along is not part of the client update.
        if (pathTag.Value.Contains("dotNetFx"))
        {
          continue;
        }

        // The server stores the product part of the installer names in upper case.
        updateFiles_.Add(pathTag.Value.Replace(".asc.", ".ASC.").Replace(".asht.", ".ASHT."));
      }

      return true;
    }

    private static Version Normalize(Version version) =>
      new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
  }
}
