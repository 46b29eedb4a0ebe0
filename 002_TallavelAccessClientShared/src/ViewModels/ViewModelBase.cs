using System;
using System.Globalization;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     Class ViewModelBase.
/// </summary>
public abstract class ViewModelBase : NotificationLoggingBase, IDisposable
{
    #region Protected Properties

    /// <summary>
    ///     Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public abstract string DisplayName { get; }
    #endregion

    #region Construction / Destruction

    /// <summary>
    ///     Initializes a new instance of the <see cref="ViewModelBase" /> class.
    /// </summary>
    protected ViewModelBase(ILogger logger)
        : base(logger)
    {
    }
    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///     Releases resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Only logs a debug line with type, display name and hash code. DisplayName is read here, so
    /// derived classes must keep it readable during disposal. Logger exceptions are written to the
    /// console rather than rethrown.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        string message = string.Format(CultureInfo.CurrentCulture, "{0} ({1}) ({2}) Finalized", GetType().Name, DisplayName, GetHashCode());
        try
        {
            Logger.Debug(message);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }
    #endregion
}
