using System.Windows.Threading;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     Class WorkPageBaseViewModel.
/// </summary>
public abstract class WorkPageBaseViewModel : WorkItemPageBaseViewModel
{
    #region Fields

    private WorkItemPageBaseViewModel currentWorkItem_;
    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets or sets the current ViewModel.
    /// </summary>
    public WorkItemPageBaseViewModel CurrentWorkItem
    {
        get => currentWorkItem_;
        set
        {
            // Assigning the current item again does nothing.
            if (Equals(currentWorkItem_, value))
                return;
            // The old item always closes. The new one opens only outside initialization, because
            // the owning page opens it later in PageOpening.
            currentWorkItem_?.PageClosing();
            currentWorkItem_ = value;

            if (!IsInitializing)
                currentWorkItem_?.PageOpening();
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is initializing.
    /// </summary>
    protected bool IsInitializing { get; set; }
    #endregion

    #region Construction / Destruction

    /// <summary>
    ///     Initializes a new instance of the <see cref="WorkPageBaseViewModel" /> class.
    /// </summary>
    protected WorkPageBaseViewModel(ILogger logger, Dispatcher dispatcher)
        : base(logger, dispatcher)
    {
    }
    #endregion
}
