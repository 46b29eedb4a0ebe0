/*
 * Base classes for work item pages. Opening and closing a page only write trace lines with its
 * display name. The generic variant rebuilds a context menu of DynamicContextMenuItem entries for
 * a row item each time the menu opens, but only while the menu is enabled; derived classes fill
 * the menu and may assign the row double-click command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
/// Class WorkItemPageBaseViewModel.
/// </summary>
public abstract class WorkItemPageBaseViewModel : PageBaseViewModel
{
    #region construction / destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkItemPageBaseViewModel" /> class.
    /// </summary>
    protected WorkItemPageBaseViewModel(ILogger logger, Dispatcher dispatcher)
        : base(logger, dispatcher)
    {
    }
    #endregion

    #region public methods and operators

    /// <summary>
    /// The isShutDown flag is ignored here, and both lifecycle methods only log at trace level.
    /// </summary>
    public override void PageClosing(bool isShutDown = false)
    {
        Logger.Trace("Page '{0}' closing", DisplayName);
    }

    public override void PageOpening()
    {
        Logger.Trace("Page '{0}' opening", DisplayName);
    }
    #endregion
}

public abstract class ContextMenuWorkItemPageBaseViewModel<T> : WorkItemPageBaseViewModel
{
    public ObservableCollection<DynamicContextMenuItem<T>> ContextActions { get; } = new();

    public ICommand? ContextActionsOpeningCommand { get; protected set; }

    public ICommand? RowDoubleClickCommand { get; protected set; }

    #region construction / destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextMenuWorkItemPageBaseViewModel{T}" /> class.
    /// </summary>
    protected ContextMenuWorkItemPageBaseViewModel(ILogger logger, Dispatcher dispatcher)
        : base(logger, dispatcher)
    {
        // The view passes the row item as the command parameter, typed as T.
        ContextActionsOpeningCommand = new SmartRelayCommand<T>(ExecuteContextActionsOpeningCommand);
    }
    #endregion

    private void ExecuteContextActionsOpeningCommand(T item)
    {
        // While the menu is disabled, the entries from the last opening are left in place rather
        // than cleared.
        if (!IsContextMenuEnabled)
            return;
        // Clearing first keeps entries from an earlier row from building up before
        // FillContextActions adds the new ones.
        ContextActions.Clear();
        FillContextActions(item);
    }

    protected abstract void FillContextActions(T item);

    /// <summary>
    /// Starts as false, so no menu is built until a derived class or a binding enables it.
    /// </summary>
    private bool isContextMenuEnabled_;

    public bool IsContextMenuEnabled
    {
        get => isContextMenuEnabled_;
        set
        {
            // There is no equality check, so every assignment raises PropertyChanged.
            isContextMenuEnabled_ = value;
            OnPropertyChanged();
        }
    }
}
