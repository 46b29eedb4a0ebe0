/*
 * Backs the call rerouting page by exposing the rerouting entries held by the session's rerouting
 * handler and letting the user toggle an entry's favorite state through a command. PageOpening
 * reloads the list from the handler and re-reads the favorites setting. It then picks the entry
 * whose Key equals the session's current rerouting address and passes it to the configuration view
 * model, together with every contact except assistant entries. PageClosing only forwards to the
 * configuration view model.
 */
namespace Tallavel.Access.Concierge.ViewModels.SystemFunctions
{
  using System.Linq;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Tallavel.Access.ClientShared.ComponentModel;
  using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
  using Tallavel.Access.ClientShared.ViewModels;
  using Tallavel.Access.ClientShared.ViewModels.SystemFunctions;
  using Tallavel.Access.DomainLogic.Controller;
  using Tallavel.Access.DomainLogic.Handler;
  using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
  using Tallavel.Access.DomainLogic.Handler.VCardHandler;
  using Ninject.Extensions.Logging;
  using System.Collections.ObjectModel;

  public sealed class CallReroutingPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<CallReroutingViewModel>
  {
    private readonly ICallReroutingHandler callReroutingHandler_;
    private readonly IVCardHandler vCardHandler_;
    private readonly IContextMenuFactory contextMenuFactory_;
    private readonly SharedData sharedData_;
    private readonly SessionData sessionData_;
    private bool isFavoriteEnabled_;
    private bool isBusy_;

    public CallReroutingPageWorkItemViewModel(ILogger logger, Dispatcher dispatcher,
      SharedData sharedData, SessionData sessionData, CallReroutingConfigurationViewModel configurationViewModel,
      ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
      : base(logger, dispatcher)
    {
      sharedData_ = sharedData;
      sessionData_ = sessionData;
      ConfigurationViewModel = configurationViewModel;
      callReroutingHandler_ = sessionContainer.GetCallReroutingHandler();
      vCardHandler_ = sessionContainer.GetVCardHandler();
      contextMenuFactory_ = contextMenuFactory;

      // Toggles based on the entry's current IsFavorite: true removes it from favorites and false
      // adds it. The handler makes the change, not this view model.
      FavoriteChangedCommand = new SmartRelayCommand<CallReroutingViewModel>(callReroutingViewModel =>
      {
        Logger.Debug("Changing 'IsFavorite' of '{0}'", callReroutingViewModel.Key);
        if (callReroutingViewModel.IsFavorite)
        {
          callReroutingHandler_.RemoveFromFavorites(callReroutingViewModel);
        }
        else
        {
          callReroutingHandler_.AddToFavorites(callReroutingViewModel);
        }
      });

      // This is only the initial value. PageOpening reads the setting again, so a change made
      // while the page was closed is picked up.
      IsFavoriteEnabled = sharedData.ApplicationSettings.EnableFavorites;

      IsContextMenuEnabled = true;
    }

    public ICommand FavoriteChangedCommand { get; }

    public override string DisplayName => nameof(CallReroutingPageWorkItemViewModel);

    /// <summary>
    /// Reads the handler's collection on each access, so the view binds to whatever list the
    /// handler holds after RetrieveCallReroutingViewModelItemList.
    /// </summary>
    public ObservableCollection<CallReroutingViewModel> CallReroutingList =>
      callReroutingHandler_.CallReroutingViewModelItemList;

    public CallReroutingConfigurationViewModel ConfigurationViewModel { get; }

    public bool IsFavoriteEnabled
    {
      get => isFavoriteEnabled_;
      set => this.SetProperty(ref isFavoriteEnabled_, value, nameof(IsFavoriteEnabled));
    }

    public bool IsBusy
    {
      get => isBusy_;
      set => this.SetProperty(ref isBusy_, value, nameof(IsBusy));
    }

    public override void PageOpening()
    {
      IsBusy = true;

      callReroutingHandler_.RetrieveCallReroutingViewModelItemList();
      IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;

      // Null when no entry's Key equals the session's rerouting address; that null is passed on to
      // the configuration view model as it is.
      var currentCallReroutingViewModel = callReroutingHandler_.CallReroutingViewModelItemList
        .FirstOrDefault(x => x.Key == sessionData_.CallReroutingAddress);

      // Assistant entries are left out of the candidates handed to the configuration, and ToList
      // fixes the set at this moment.
      var entities = vCardHandler_.VCards.Where(x =>
        x.EntityType != VCardViewModelType.Assistant).ToList();

      ConfigurationViewModel.PageOpening(entities, currentCallReroutingViewModel);

      IsBusy = false;
    }

    public override void PageClosing(bool isShutDown = false)
    {
      IsBusy = true;
      ConfigurationViewModel.PageClosing(isShutDown);
      IsBusy = false;
    }

    protected override void FillContextActions(CallReroutingViewModel contextItem)
    {
      // Leaves ContextActions unchanged when the menu is disabled.
      if (!IsContextMenuEnabled)
      {
        return;
      }

      foreach (var contextActions in contextMenuFactory_.CreateContextMenu(contextItem))
      {
        ContextActions.Add(contextActions);
      }
    }
  }
}
