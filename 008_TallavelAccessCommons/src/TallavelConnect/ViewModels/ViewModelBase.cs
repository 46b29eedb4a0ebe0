/*
 * Base class for view models. It adds a change-notifying display name and a dispose pattern whose
 * only work here is a debug log line naming the type, display name and hash code.
 */
using System;
using System.Globalization;
using Tallavel.Access.Logging;
using NotificationBase = Tallavel.Access.ControlLibrary.NotificationBase;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
  public abstract class ViewModelBase : NotificationBase, IDisposable
  {
    private string displayName;

    public virtual string DisplayName
    {
      get => displayName;
      protected set
      {
        if (string.Equals(displayName, value, StringComparison.Ordinal))
        {
          return;
        }

        displayName = value;
        OnPropertyChanged(nameof(DisplayName));
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Logs with either value of disposing. A failure in the logger is caught and written to the
    /// console, so logging errors do not escape Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      var logString = string.Format(CultureInfo.CurrentCulture, "{0} ({1}) ({2}) Finalized", GetType().Name, DisplayName, GetHashCode());

      try
      {
        LogProvider.GetCurrentClassLogger().Debug(logString);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }
  }
}
