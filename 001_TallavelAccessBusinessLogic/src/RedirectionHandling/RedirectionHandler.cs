/*
 * Keeps an in-memory set of redirection view models for each access system in step with the
 * state-point service, and sends user changes back to it. LoadRedirections asks the service for
 * each access user's redirection list in the background. Each reply arrives through
 * RedirectionListReceived, where entries are added, removed or updated under a shared lock and
 * RedirectionListUpdated is raised. Live value changes from the subscription service update
 * existing entries on the WPF dispatcher thread. HandleRedirection writes a value and
 * GetRedirection reads one on demand; neither touches the stored set.
 */
using AutoMapper;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EventArgs = System.EventArgs;

namespace Tallavel.Access.BusinessLogic.RedirectionHandling
{
  internal class RedirectionHandler : IRedirectionHandler
  {
    #region Fields

    /// <summary>
    /// Static, so every handler instance shares one lock; it makes each whole add, remove and
    /// update pass atomic, which the concurrent dictionary alone would not do.
    /// </summary>
    private static readonly object collectionUpdateLock = new object();
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    /// <summary>
    /// Captured once when the type is first used, so a WPF Application must already exist at that
    /// point; subscription updates are moved onto this thread.
    /// </summary>
    private static readonly Dispatcher dispatcher = Application.Current.Dispatcher;
    private readonly IMapper mapper;
    private readonly IStatePointService statePointService;
    private readonly IContactHandler contactHandler;
    private readonly IConnectionService connectionService;
    /// <summary>
    /// View models are stored under their Key, which is SystemId and address joined by an
    /// underscore. The default comparer makes lookups case-sensitive, while list reconciliation
    /// compares keys ignoring case.
    /// </summary>
    private readonly ConcurrentDictionary<string, RedirectionViewModel> currentRedirections = new ConcurrentDictionary<string, RedirectionViewModel>();

    #endregion Fields

    #region Constructor

    public RedirectionHandler(IBusinessHandlerFactory businessHandlerFactory, IDataServiceFactory dataServiceFactory, IMapper mapper)
    {
      logger.Debug("Creating IRedirectionHandler instance.");
      this.mapper = mapper;
      connectionService = dataServiceFactory.CreateConnectionService();
      contactHandler = businessHandlerFactory.CreateContactHandler();
      statePointService = dataServiceFactory.CreateStatePointService();

      // The subscription service is needed only to attach the handler below, so it is not kept in
      // a field.
      var subscriptionService = dataServiceFactory.CreateSubscriptionService();

      // Results of SetStatePoint and LoadList come back only through these events, so the handlers
      // must be attached before any request is made.
      statePointService.SetStatePointExecuted += StatePointService_SetStatePointExecuted;
      statePointService.RedirectionListReceived += StatePointService_RedirectionListReceived;
      subscriptionService.RedirectionStatePointChanged += SubscriptionService_RedirectionStatePointChanged;
    }

    #endregion Constructor

    #region IRedirectionHandler

    public event EventHandler<ListUpdatedEventArgs<RedirectionViewModel>> RedirectionListUpdated;

    /// <summary>
    /// Returns a snapshot copy, so later dictionary changes do not alter an array already returned.
    /// </summary>
    public RedirectionViewModel[] CurrentRedirections
    {
      get
      {
        return currentRedirections.Values.ToArray();
      }
    }

    /// <summary>
    /// Returns at once; the lists arrive later through RedirectionListReceived, and each reply
    /// raises RedirectionListUpdated.
    /// </summary>
    public void LoadRedirections()
    {
      logger.Info("Update of RedirectionList requested.");
      Task.Factory.StartNew(() =>
      {
        var accessUsers = statePointService.AccessUsers;
        var first = true;
        foreach (var accessUser in accessUsers)
        {
          // Waits 50 ms before the first request only; the remaining users are asked back to back.
          if (first)
          {
            Thread.Sleep(50);
            first = false;
          }

          logger.Trace("Requesting RedirectionList for SystemId '{0}'", accessUser.Id);
          statePointService.LoadList(accessUser, StatePointTypeList.Redirections);
        }
      });
    }

    /// <summary>
    /// Sends the value to the state-point service without touching the stored view model, and the
    /// value defaults to empty. The outcome is only logged, by
    /// StatePointService_SetStatePointExecuted.
    /// </summary>
    public void HandleRedirection(int systemId, string address, string value = "")
    {
      if (string.IsNullOrEmpty(address))
      {
        logger.Warn("Redirection address was empty.");
        return;
      }

      // An unknown or disconnected system is skipped with only a debug log, so the caller gets no
      // error.
      if (!GetAccessUserForId(systemId, out var accessUser) || !accessUser.IsConnected)
      {
        logger.Debug("No user with the with the SystemId '{0}' found, and/or user is not connected.", systemId);
        return;
      }

      var statepoint = new StatePointDto<string>()
      {
        SystemId = systemId,
        Address = address,
        StatePointType = StatePointType.Redirection,
        Value = value
      };

      logger.Trace("Setting redirection '" + statepoint.Address + "' with '" + statepoint.Value + "'");
      statePointService.SetStatePoint(accessUser, statepoint);
    }

    /// <summary>
    /// Returns null for an empty address, an unknown system or a disconnected user. Otherwise it
    /// fetches the state point directly and builds a fresh view model, which is not added to the
    /// stored set.
    /// </summary>
    public async Task<RedirectionViewModel> GetRedirection(int systemId, string address)
    {
      if (string.IsNullOrEmpty(address))
      {
        return null;
      }

      if (!GetAccessUserForId(systemId, out var accessUser))
      {
        return null;
      }

      if (!accessUser.IsConnected)
      {
        logger.Warn("Unable to trigger statepoint, user '{0}' is not connected", accessUser.DisplayName);
        return null;
      }

      // The 'as' cast yields null when the service returns a state point of another value type.
      var statepoint = (await statePointService.GetStatePoint(accessUser, address)) as StatePointDto<string>;
      var viewModel = mapper.Map<StatePointDto<string>, RedirectionViewModel>(statepoint);
      FillRedirectionProperties(viewModel);
      // FillRedirectionProperties parsed the value before it set Number from the contact. Parsing
      // again recomputes IsVoicemail as Target equal to the newly filled Number.
      viewModel.FillPropertiesFromValue();
      return viewModel;
    }

    /// <summary>
    /// The delegate is copied first so that a subscriber removed between the null check and the
    /// call cannot cause a null reference. The event is raised on whatever thread delivered the
    /// list, while the lock is still held.
    /// </summary>
    protected virtual void OnRedirectionListUpdated(ListUpdatedEventArgs<RedirectionViewModel> e)
    {
      var handler = RedirectionListUpdated;
      logger.Trace("Invoking {0} event", nameof(RedirectionListUpdated));
      handler?.Invoke(this, e);
    }

    #endregion IRedirectionHandler

    #region Helpers

    /// <summary>
    /// Picks the first access user whose Id equals systemId; returns false with a null user when
    /// none matches.
    /// </summary>
    private bool GetAccessUserForId(int systemId, out AccessUser accessUser)
    {
      accessUser = statePointService.AccessUsers.FirstOrDefault(su => su.Id.Equals(systemId));
      return accessUser != null;
    }

    #endregion Helpers

    #region EventHandlers

    /// <summary>
    /// Only logs the outcome of redirection writes; every other state-point type is ignored.
    /// </summary>
    private void StatePointService_SetStatePointExecuted(object sender, GenericResultEventArgs<StatePointBaseDto> e)
    {
      if (!e.Value.StatePointType.Equals(StatePointType.Redirection))
      {
        return;
      }

      logger.Trace(string.Format("Redirection '{0}' change was successful '{1}'", e.Value.Key, e.IsValid));
    }

    /// <summary>
    /// Live changes only update view models already loaded by a list reply; an unknown key is
    /// dropped with a warning.
    /// </summary>
    private void SubscriptionService_RedirectionStatePointChanged(object sender, DataPlugin.Entities.EventArgs<StatePointDto<string>> e)
    {
      if (!currentRedirections.ContainsKey(e.Content.Key))
      {
        logger.Warn("Redirection '{0}' did not exist in dictionary.", e.Content.Key);
        return;
      }

      // Off the UI thread, the handler reposts itself to the dispatcher and returns. The reposted
      // call runs the key check again and then changes the view model on the UI thread, so bound
      // views get PropertyChanged there.
      if (!dispatcher.CheckAccess())
      {
        dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandler<DataPlugin.Entities.EventArgs<StatePointDto<string>>>(SubscriptionService_RedirectionStatePointChanged), sender, e);
        return;
      }

      var redirectionVM = currentRedirections[e.Content.Key];
      redirectionVM.Value = e.Content.Value;
      // Re-parses the new value and refreshes the contact data, so Target, Time, mode and the
      // voicemail flags follow the value.
      FillRedirectionProperties(redirectionVM);
      logger.Trace("Setting redirection '{0}' to '{1}'", e.Content.Key, e.Content.Value);
    }

    /// <summary>
    /// Reconciles the stored view models of one system with the full list that system sent; entries
    /// of other systems are untouched. For example, with stored keys A and B and an incoming list
    /// of B with a new value plus C: C is mapped, filled and added, A is removed, and B is updated
    /// in place.
    /// </summary>
    private void StatePointService_RedirectionListReceived(object sender, GenericListQueriedEventArgs<StatePointDto<string>> args)
    {
      lock (collectionUpdateLock)
      {
        logger.Info("'{0}' redirections received from AccessUser '{1}'", args.Content.Length, args.SystemId);
        // This snapshot is taken before any change, so entries added below are not treated as old
        // by the removal and update steps.
        var oldRedirectionViewModels = currentRedirections.Values.Where(cnt => cnt.SystemId.Equals(args.SystemId)).ToArray();
        // An incoming state point is new when no stored key of this system matches it, ignoring
        // case.
        var newStatePoints = args.Content.Where(c => oldRedirectionViewModels.All(d => !d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
        var newRedirectionViewModels = mapper.Map<StatePointDto<string>[], RedirectionViewModel[]>(newStatePoints);
        var addedRedirectionsVM = new List<RedirectionViewModel>();

        foreach (var redirectionVM in newRedirectionViewModels)
        {
          logger.Trace("Adding DoormaticViewModel '{0}' to dictionary.", redirectionVM.Key);
          FillRedirectionProperties(redirectionVM);
          // TryAdd fails when the key is already in the dictionary; such an item is left out of
          // the added list.
          if (currentRedirections.TryAdd(redirectionVM.Key, redirectionVM))
          {
            addedRedirectionsVM.Add(redirectionVM);
          }
          else
          {
            logger.Debug("Unable to add RedirectionViewModel '{0}' to the dictionary", redirectionVM.Key);
          }
        }

        // Old entries missing from the reply are removed, again comparing keys ignoring case.
        var removedPreviews = oldRedirectionViewModels.Where(c => args.Content.All(d => !d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToList();
        var removedRedirectionsVM = new List<RedirectionViewModel>();

        foreach (var remove in removedPreviews)
        {
          if (currentRedirections.TryRemove(remove.Key, out var removedVM))
          {
            removedRedirectionsVM.Add(removedVM);
          }
          else
          {
            logger.Debug("Unable to remove RedirectionViewModel '{0}' from the dictionary", remove.Key);
          }
        }

        // Picks entries present in both lists whose value differs ignoring case, or whose
        // IsReadOnly no longer agrees with a ReadOnly permission.
        foreach (var statePointDto in args.Content.Where(c => oldRedirectionViewModels.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && (!c.Value.Equals(d.Value, StringComparison.OrdinalIgnoreCase) || !c.Permission.Equals(ServerPermission.ReadOnly).Equals(d.IsReadOnly)))).ToList())
        {
          // The dictionary lookup is exact, so an entry matched above only by case, or one removed
          // meanwhile, is skipped.
          if (!currentRedirections.ContainsKey(statePointDto.Key))
          {
            continue;
          }

          var redirectionViewModel = currentRedirections[statePointDto.Key];
          // Updated items change in place and report through their own PropertyChanged, not
          // through the list event.
          redirectionViewModel.IsReadOnly = statePointDto.Permission == ServerPermission.ReadOnly;
          redirectionViewModel.Value = statePointDto.Value;
          FillRedirectionProperties(redirectionViewModel);
        }

        // Raises the event with the added and removed items and an empty third list, even when
        // nothing changed.
        OnRedirectionListUpdated(ListUpdatedEventArgs<RedirectionViewModel>.Create(addedRedirectionsVM.ToArray(), removedRedirectionsVM, new List<RedirectionViewModel>()));
      }
    }

    /// <summary>
    /// Order matters: the value is parsed first so that Entity, the second address segment, is set
    /// before the contact lookup uses it.
    /// </summary>
    private void FillRedirectionProperties(RedirectionViewModel viewModel)
    {
      viewModel.FillPropertiesFromValue();
      var resolvedContact = contactHandler.ResolveContactViewModel(viewModel.SystemId, viewModel.Entity);
      if (resolvedContact != null)
      {
        viewModel.ContactType = resolvedContact.ContactType;
        viewModel.Label = resolvedContact.DisplayName;
        // Voicemail is offered for contacts flagged IsAsht or of type Concierge.
        viewModel.CanVoicemail = resolvedContact.IsAsht || resolvedContact.ContactType == ContactType.Concierge;
        viewModel.Number = resolvedContact.CallNumber;

        // This only ever sets IsVoicemail to true; a target that does not match leaves whatever
        // the parse set.
        if (viewModel.Target == resolvedContact.CallNumber)
        {
          viewModel.IsVoicemail = true;
        }
      }
      else
      {
        // Without a resolved contact, an address equal to the RedirAddress of the connection
        // service's first access user, ignoring case, marks a local redirection; any other address
        // is external.
        var localUser = connectionService.AccessUsers.FirstOrDefault();
        if (localUser != null && viewModel.Address.Equals(localUser.RedirAddress, StringComparison.OrdinalIgnoreCase))
        {
          viewModel.ContactType = localUser.IsConciergeAccount ? ContactType.LocalConcierge : ContactType.LocalResident;
          viewModel.Number = localUser.CallNumber;
          // Cuts the label at the first '(' when it contains both parentheses, so 'Hall (2)'
          // becomes 'Hall ' with the trailing space kept.
          if (viewModel.Label.Contains("(") && viewModel.Label.Contains(")"))
          {
            viewModel.Label = viewModel.Label.Remove(viewModel.Label.IndexOf("(", StringComparison.Ordinal));
          }
        }
        else
        {
          viewModel.ContactType = ContactType.Extern;
        }
      }
    }

    #endregion
  }
}
