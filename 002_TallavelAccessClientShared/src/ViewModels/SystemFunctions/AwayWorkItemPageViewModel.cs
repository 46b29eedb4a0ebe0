/*
 * Backs a page listing the away-state points held by the session's away handler. The user can flip
 * a point's state with the slider or a row double-click, and add or remove the point from
 * favorites. The constructor wires both toggle gestures to one local routine. PageOpening asks the
 * handler to reload the list and re-reads the favorites setting. Only on the mobile client,
 * context-menu items built by the factory are appended for the item a context action is requested
 * on.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.ClientShared.ViewModels.SystemFunctions;

public sealed class AwayWorkItemPageViewModel : ContextMenuWorkItemPageBaseViewModel<AwayViewModel>
{
    private readonly IAwayHandler awayHandler_;
    private readonly IContextMenuFactory contextMenuFactory_;
    private readonly SharedData sharedData_;
    private AwayViewModel selectedAwayViewModel_;
    private bool isFavoriteEnabled_;

    public AwayWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons,
                                     SharedData sharedData, ISessionContainer sessionContainer,
                                     IContextMenuFactory contextMenuFactory)
        : base(logger, dispatcher)
    {
        sharedData_       = sharedData;
        awayHandler_      = sessionContainer.GetAwayHandler();
        contextMenuFactory_ = contextMenuFactory;

        // Chooses the action from the current flag: a point already marked favorite is removed,
        // any other point is added. The flag itself is not changed here.
        FavoriteChangedCommand = new SmartRelayCommand<AwayViewModel>(awayViewModel =>
        {
            Logger.Debug("Changing 'IsFavorite' of '{0}'", awayViewModel.Key);
            if (awayViewModel.IsFavorite)
            {
                awayHandler_.RemoveFromFavorites(awayViewModel);
            }
            else
            {
                awayHandler_.AddToFavorites(awayViewModel);
            }
        });

        // Shared by the slider and row double-click. Points that are mid-transition or read-only
        // are ignored. Otherwise the handler is asked for the opposite of the current Value, so
        // true is requested as false.
        void ExecuteAwayStateChange(AwayViewModel viewModel)
        {
            if (viewModel.IsTransitioning || viewModel.IsReadOnly)
            {
                return;
            }

            var value = !viewModel.Value;
            awayHandler_.SwitchAwayStatePoint(viewModel, value);
        }

        SliderValueChangedCommand = new SmartRelayCommand<AwayViewModel>(ExecuteAwayStateChange);
        RowDoubleClickCommand     = new SmartRelayCommand<AwayViewModel>(ExecuteAwayStateChange);

        IsFavoriteEnabled    = sharedData.ApplicationSettings.EnableFavorites;
        // Context actions are offered only when running as the mobile client.
        IsContextMenuEnabled =
            appCommons.AppType ==
            AppType.MobileClient;
    }

    public ICommand FavoriteChangedCommand { get; }
    
    public ICommand SliderValueChangedCommand { get; }

    public override string DisplayName => "AwayWorkItemPageViewModel";

    /// <summary>
    /// Returns the handler's collection directly rather than a collection held by this view model.
    /// </summary>
    public ObservableCollection<AwayViewModel> AwayStatePointList => awayHandler_.AwayStatePointList;

    public AwayViewModel SelectedAwayViewModel
    {
        get => selectedAwayViewModel_;
        set
        {
            selectedAwayViewModel_ = value;
            OnPropertyChanged(nameof(SelectedAwayViewModel));
        }
    }

    public bool IsFavoriteEnabled
    {
        get => isFavoriteEnabled_;
        set
        {
            isFavoriteEnabled_ = value;
            OnPropertyChanged(nameof(IsFavoriteEnabled));
        }
    }

    public override void PageOpening()
    {
        awayHandler_.RetrieveAwayStatePointList();
        // Re-read on every opening so a favorites setting changed since construction takes effect.
        IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;
    }

    protected override void FillContextActions(AwayViewModel contextItem)
    {
        if (!IsContextMenuEnabled)
        {
            return;
        }

        var contextMenu = contextMenuFactory_.CreateContextMenu(contextItem);
        foreach (var item in contextMenu)
        {
            ContextActions.Add(item);
        }
    }
}
