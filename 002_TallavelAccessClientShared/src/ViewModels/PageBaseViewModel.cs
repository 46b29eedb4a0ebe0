using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     Class PageBaseViewModel.
/// </summary>
public abstract class PageBaseViewModel : NotificationLoggingBase, IPageBaseViewModel
{
    #region Public Properties

    /// <summary>
    ///     Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public abstract string DisplayName { get; }
    #endregion

    #region Protected Properties

    /// <summary>
    ///     Gets the dispatcher.
    /// </summary>
    /// <value>The dispatcher.</value>
    protected Dispatcher Dispatcher { get; }
    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///     Method is always called when the ViewModel is created/loaded.
    /// </summary>
    public abstract void PageOpening();

    /// <summary>
    ///     Method is called when the ViewModel is closed/unloaded.
    /// </summary>
    public abstract void PageClosing(bool isShutDown = false);
    #endregion

    #region Construction / Destruction

    /// <summary>
    ///     Initializes a new instance of the <see cref="PageBaseViewModel" /> class.
    /// </summary>
    protected PageBaseViewModel(ILogger logger, Dispatcher dispatcher)
        : base(logger)
    {
        // The dispatcher is fixed at construction, so a page keeps the one it was created with.
        // PageOpening and PageClosing are called by the owner when the page becomes, or stops
        // being, current.
        Dispatcher = dispatcher;
    }
    #endregion
}
