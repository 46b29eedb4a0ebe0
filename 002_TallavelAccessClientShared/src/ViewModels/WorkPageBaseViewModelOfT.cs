using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     Class WorkPageBaseViewModel with typed work items.
/// </summary>
public abstract class WorkPageBaseViewModel<T> : WorkPageBaseViewModel
    where T : Enum
{
    #region Fields

    private T selectedWorkItem_;
    #endregion

    #region Con(De)structors

    /// <summary>
    ///     Initializes a new instance of the <see cref="WorkPageBaseViewModel{T}" /> class.
    /// </summary>
    protected WorkPageBaseViewModel(ILogger logger, Dispatcher dispatcher)
        : base(logger, dispatcher)
    {
        // Requests for a value with no registered work item are ignored.
        ChangeSelectedWorkItemCommand = new SmartRelayCommand<T>(requestedWorkItem =>
        {
            if (!WorkItems.ContainsKey(requestedWorkItem)) return;
            SelectedWorkItem = requestedWorkItem;
        });
    }
    #endregion

    #region Public Properties

    public ICommand ChangeSelectedWorkItemCommand { get; }

    public T SelectedWorkItem
    {
        get => selectedWorkItem_;
        set
        {
            // The selection is stored even when no work item exists for the value. In that case
            // CurrentWorkItem keeps its previous page.
            selectedWorkItem_ = value;

            if (WorkItems.ContainsKey(value))
            {
                CurrentWorkItem = WorkItems[value];
            }

            OnPropertyChanged();
        }
    }

    public T DefaultWorkItem { get; set; }
    #endregion

    #region Protected Properties

    /// <summary>
    ///     Gets the active view models.
    /// </summary>
    /// <value>The active view models.</value>
    protected Dictionary<T, WorkItemPageBaseViewModel> WorkItems { get; } = new Dictionary<T, WorkItemPageBaseViewModel>();
    #endregion

    #region Public Methods and Operators
    /// <summary>
    ///     Method is always called when the ViewModel is created/loaded.
    /// </summary>
    public override void PageOpening()
    {
        base.PageOpening();
        CurrentWorkItem?.PageOpening();
    }

    /// <summary>
    ///     Method is always called when the ViewModel is closed/unloaded.
    /// </summary>
    public override void PageClosing(bool isShutDown = false)
    {
        base.PageClosing(isShutDown);
        // A normal close only closes the current item and keeps every item for reuse.
        if (!isShutDown)
        {
            CurrentWorkItem?.PageClosing(false);
            return;
        }

        // On shutdown, switching back to the default opens the default item, since this is not
        // initialization. The loop then closes every item with true, and the dictionary is
        // emptied.
        SelectedWorkItem = DefaultWorkItem;
        foreach (WorkItemPageBaseViewModel vm in WorkItems.Values.ToArray())
            vm.PageClosing(true);
        WorkItems.Clear();
    }
    #endregion

    #region Methods

    /// <summary>
    ///     Initializes the work items.
    /// </summary>
    protected void InitWorkItems(T initial)
    {
        // Creates one work item per enum value not yet present, so calling again keeps existing
        // items. A null from CreateWorkPageBaseViewModel is stored as it is.
        foreach (T enumValue in Enum.GetValues(typeof(T)))
        {
            if (WorkItems.ContainsKey(enumValue)) continue;
            WorkItemPageBaseViewModel vm = CreateWorkPageBaseViewModel(enumValue);
            WorkItems.Add(enumValue, vm);
        }

        // initial must be a defined enum value, or the lookup below throws. IsInitializing keeps
        // the initial item from opening until the work page itself opens. The explicit
        // CurrentWorkItem assignment is a no-op once SelectedWorkItem has set it.
        IsInitializing = true;
        SelectedWorkItem = initial;
        DefaultWorkItem = initial;
        CurrentWorkItem = WorkItems[initial];
        IsInitializing = false;
    }

    /// <summary>
    ///     Creates the work work item page base view model.
    /// </summary>
    /// <returns>WorkItemPageBaseViewModel.</returns>
    protected abstract WorkItemPageBaseViewModel? CreateWorkPageBaseViewModel(T requestedViewModel);
    #endregion
}
