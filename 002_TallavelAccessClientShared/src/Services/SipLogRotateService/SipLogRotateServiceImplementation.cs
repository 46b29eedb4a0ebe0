using System;
using System.IO;
using System.Linq;
using Tallavel.Access.DomainLogic.ComponentModel;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Services.SipLogRotateService
{
  /// <summary>
  /// Keeps the SIP stack's log folder from growing: Rotate deletes the files in it (and in its
  /// subfolders) last written more than maxRetainedDays days ago, then the subfolders left empty.
  /// A retention below one day keeps everything; so does a missing folder.
  /// </summary>
  internal class SipLogRotateServiceImplementation : LoggingBase, ISipLogRotateService
  {
    private int    maxRetainedDays_;
    private string sipLogFolderPath_;

    public SipLogRotateServiceImplementation(ILogger loggerParam)
      : base(loggerParam)
    {
    }

    public void Init(in int maxRetainedDays, in string sipLogFolderPath)
    {
      maxRetainedDays_  = maxRetainedDays;
      sipLogFolderPath_ = sipLogFolderPath;
    }

    public void Rotate()
    {
      if (maxRetainedDays_ < 1 || string.IsNullOrEmpty(sipLogFolderPath_) || !Directory.Exists(sipLogFolderPath_))
      {
        Logger.Debug("No SIP log rotation, retention '{0}' days, folder '{1}'", maxRetainedDays_, sipLogFolderPath_);
        return;
      }

      var oldestKept = DateTime.Now.AddDays(-maxRetainedDays_);
      var folder     = new DirectoryInfo(sipLogFolderPath_);
      var deleted    = 0;
      foreach (var file in folder.EnumerateFiles("*", SearchOption.AllDirectories))
      {
        if (file.LastWriteTime >= oldestKept)
          continue;
        try
        {
          file.Delete();
          deleted++;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
          // A log the SIP stack still holds open stays until the next rotation.
          Logger.Warn("Unable to delete SIP log '{0}': {1}", file.FullName, e.Message);
        }
      }

      // Deepest first, so a folder holding only empty folders goes as well.
      foreach (var subFolder in folder.GetDirectories("*", SearchOption.AllDirectories).OrderByDescending(d => d.FullName.Length))
      {
        try
        {
          if (subFolder.GetFileSystemInfos().Length == 0)
            subFolder.Delete();
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
          Logger.Warn("Unable to delete SIP log folder '{0}': {1}", subFolder.FullName, e.Message);
        }
      }

      Logger.Info("SIP log rotation deleted {0} file(s) older than {1} day(s) from '{2}'", deleted, maxRetainedDays_, sipLogFolderPath_);
    }
  }
}
