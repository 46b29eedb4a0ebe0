/*
 * Keeps an in-memory, key-indexed set of boolean state point view models for the access users of
 * the state point service, and sends user commands back to that service. LoadStatePoints requests
 * each user's switch list on a background task. The replies arrive through
 * StatePointService_SwitchListReceived, which compares them with the stored entries for that
 * system and raises StatePointListUpdated with the added, removed and changed items.
 * SwitchStatePoint and ToggleStatePoint run the same checks (user lookup, connection, permission)
 * before sending a value, and SwitchStatePoint also registers a timeout entry. Live change events
 * and timeout events update the stored view models, always on the dispatcher thread captured at
 * construction.
 */
namespace Tallavel.Access.BusinessLogic.StatePointHandling
{
  using Tallavel.Access.DataPlugin;
  using Tallavel.Access.DataPlugin.Services.StatePointService;

  using System;
  using System.Collections.Concurrent;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;

  using global::AutoMapper;

  using Logging;
  using Services;
  using Services.Entities;
  using Tallavel.Access.DataPlugin.Entities;
  using Tallavel.Access.DataPlugin.Entities.StatePoint;
  using Tallavel.Access.DataPlugin.Services.ConnectionService;
  using Tallavel.Access.DataPlugin.Services.SubscriptionService;

  using FavoriteHandling;

  using EventArgs = System.EventArgs;
  using DataStatePointType = Tallavel.Access.DataPlugin.Entities.StatePoint.StatePointType;

  internal class StatePointHandler : IStatePointHandler
  {
    #region Fields

    /// <summary>
    /// Static, so one lock serializes list processing across every handler instance; two list
    /// replies arriving on different threads therefore never compare against the dictionary at the
    /// same time.
    /// </summary>
    private static readonly object resultUpdateLock = new object();

    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by StatePointViewModel.Key, which is "{SystemId}_{Address}"; for example, system 3
    /// with address A1 gives "3_A1".
    /// </summary>
    private readonly ConcurrentDictionary<string, StatePointViewModel> currentStatePoints =
      new ConcurrentDictionary<string, StatePointViewModel>();

    private readonly IMapper mapper;

    private readonly IStatePointService statePointService;

    private readonly IFavoriteHandler favoriteHandler;

    private readonly ITimeoutService timeoutService;

    /// <summary>
    /// Read from the running WPF Application when the handler is created, so construction needs
    /// Application.Current; the event handlers check it to decide whether to marshal.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;

    /// <summary>
    /// Cache written by GetPrimaryAccessUser and read by the switch and toggle calls straight
    /// afterwards; every lookup for a different system replaces it, including the lookup inside
    /// CanToggleStatePoint that runs on a thread-pool thread.
    /// </summary>
    private AccessUser currentAccessUser;

    #endregion

    #region Constructors and Destructors

    public StatePointHandler(
      IMapper mapper,
      IDataServiceFactory dataServiceFactory,
      IBusinessHandlerFactory businessHandlerFactory)
    {
      logger.Debug("Creating IStatePointHandler instance.");

      this.mapper = mapper;
      this.statePointService = dataServiceFactory.CreateStatePointService();
      this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();

      var subscriptionService = dataServiceFactory.CreateSubscriptionService();
      this.timeoutService = businessHandlerFactory.CreateTimeoutService();

      this.statePointService.SwitchListReceived += this.StatePointService_SwitchListReceived;
      subscriptionService.SwitchStatePointChanged += this.SubscriptionService_SwitchStatePointChanged;
      // Light and door changes go to the same handler as switch changes, because all three events
      // carry StatePointDto<bool> payloads.
      subscriptionService.LightStatePointChanged += this.SubscriptionService_SwitchStatePointChanged;
      subscriptionService.DoorStatePointChanged += this.SubscriptionService_SwitchStatePointChanged;
      this.timeoutService.TimeoutReached += this.TimeoutService_TimeoutReached;
    }
    #endregion

    #region Public Events

    public event EventHandler<ListUpdatedEventArgs<StatePointViewModel>> StatePointListUpdated;

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns a snapshot array, so callers can enumerate it while list replies add or remove
    /// entries.
    /// </summary>
    public StatePointViewModel[] CurrentStatePoints => this.currentStatePoints.Values.ToArray();

    public int DoorTimeout => 3000;

    #endregion

    #region Public Methods and Operators

    public void Init()
    {
    }

    /// <summary>
    /// Returns immediately; results appear later through StatePointService_SwitchListReceived, so
    /// callers learn of completion only through StatePointListUpdated.
    /// </summary>
    public void LoadStatePoints()
    {
      logger.Info("Update of SwitchList requested.");

      Task.Factory.StartNew(
        () =>
          {
            var users = this.statePointService.AccessUsers;
            // Starts false so the first request goes out without delay; each later request waits
            // 50 ms, so with three users there is a pause only before the second and the third.
            var sleep = false;

            foreach (var accessUser in users)
            {
              if (sleep)
              {
                // let's sleep just a little to spread the request over the course of time
                // sothat the user is able to change spinner tab if the request damands more time.
                Thread.Sleep(50);
              }

              logger.Trace("Requesting SwitchList for AccessUser '{0}'", accessUser.Id);

              this.statePointService.LoadList(accessUser, StatePointTypeList.Switch);
              sleep = true;
            }
          });
    }

    /// <summary>
    /// Does not raise StatePointListUpdated; a following LoadStatePoints reports every point as
    /// new, because the comparison then finds no old entries.
    /// </summary>
    public void Reset()
    {
      this.currentStatePoints?.Clear();
      this.timeoutService.Reset();
    }

    /// <summary>
    /// Returns false without contacting the service when the system has no user, the user is
    /// disconnected, permission is lacking, or value is not a bool; true only means the request was
    /// sent.
    /// </summary>
    public async Task<bool> SwitchStatePoint(int systemId, string address, object value, int timeout)
    {
      if (!this.GetPrimaryAccessUser(systemId))
      {
        logger.Debug($"AccessUser with '{systemId}' does not exist.");
        return false;
      }

      if (!this.currentAccessUser.IsConnected)
      {
        logger.Debug("User '{0}' is invalid or not connected", systemId);
        return false;
      }

      // ConfigureAwait(true) resumes on the captured context, so the rest of the method runs where
      // the caller started.
      if (!await this.CanToggleStatePoint(systemId, address).ConfigureAwait(true))
      {
        logger.Debug(
          "Logged in user does not have permission to to toggle StatePoint '{1}_{0}'",
          address,
          systemId);
        return false;
      }

      // check if value is bool
      // only bool statepoints are supported at the moment
      if (!(value is bool state))
      {
        return false;
      }

      StatePointDto<bool> statePoint = new StatePointDto<bool>
                                         {
                                           Address = address,
                                           SystemId = systemId,
                                           Value = state
                                         };

      // Registers the negated state before sending, so a fast change event already finds the entry
      // to remove; if no event clears it, TimeoutService_TimeoutReached writes the value it
      // reports, so a request for true falls back to false.
      this.timeoutService.AddItem(
        systemId,
        address,
        !state,
        timeout,
        TimeoutItemType.StatePoint);
      this.statePointService.SetStatePoint(this.currentAccessUser, statePoint);

      return true;
    }

    /// <summary>
    /// Sends "*" as the value instead of a bool and registers no timeout entry, so an unconfirmed
    /// toggle leaves the view model as it was.
    /// </summary>
    public async Task<bool> ToggleStatePoint(int systemId, string address)
    {
      if (!this.GetPrimaryAccessUser(systemId))
      {
        logger.Debug($"AccessUser with '{systemId}' does not exist.");
        return false;
      }

      if (!this.currentAccessUser.IsConnected)
      {
        logger.Debug("User '{0}' is invalid or not connected", systemId);
        return false;
      }

      if (!await this.CanToggleStatePoint(systemId, address).ConfigureAwait(true))
      {
        logger.Debug(
          "Logged in user does not have permission to to toggle StatePoint '{1}_{0}'",
          address,
          systemId);
        return false;
      }

      StatePointDto<string> statePoint = new StatePointDto<string>
                                           {
                                             Address = address,
                                             SystemId = systemId,
                                             Value = "*"
                                           };

      this.statePointService.SetStatePoint(this.currentAccessUser, statePoint);

      return true;
    }

    /// <summary>
    /// Runs on the thread pool and also refreshes currentAccessUser; returns true only when the
    /// state point's permission is ReadWirelessPerm or ReadWirelessCritical, and false for any
    /// other permission.
    /// </summary>
    public Task<bool> CanToggleStatePoint(int systemId, string address)
    {
      return Task.Run(
        async () =>
          {
            if (!this.GetPrimaryAccessUser(systemId))
            {
              return false;
            }

            StatePointBaseDto statePoint =
              await this.statePointService.GetStatePoint(this.currentAccessUser, address)
                .ConfigureAwait(true);

            logger.Trace(
              "User has has '{0}' permission on automation state point '{1}'.",
              statePoint.Permission,
              statePoint.Key);

            return statePoint.Permission.Equals(ServerPermission.ReadWirelessPerm)
                   || statePoint.Permission.Equals(ServerPermission.ReadWirelessCritical);
          });
    }

    /// <summary>
    /// Looks up the user without touching currentAccessUser and builds a new view model that is not
    /// stored in the dictionary; returns null for an unknown system or a non-boolean state point.
    /// </summary>
    public Task<StatePointViewModel> GetStatepointViewModel(int systemId, string address)
    {
      return Task.Run(
        async () =>
          {
            var user = this.statePointService.AccessUsers.FirstOrDefault(id => id.Id.Equals(systemId));

            if (user == null)
            {
              return null;
            }

            if (!(await this.statePointService.GetStatePoint(user, address) is StatePointDto<bool> st))
            {
              return null;
            }

            StatePointViewModel statePointViewModel = new StatePointViewModel
                                                        {
                                                          SystemId = st.SystemId,
                                                          Address = st.Address,
                                                          DisplayName = st.Label,
                                                          Value = st.Value
                                                        };

            switch (st.StatePointType)
            {
              case DataStatePointType.Switch:
              case DataStatePointType.ReadWireless:
              case DataStatePointType.ReadCriticalWireless:
                statePointViewModel.StatePointType = StatePointType.Bool;
                break;
              case DataStatePointType.Door:
                statePointViewModel.StatePointType = StatePointType.Door;
                break;
              case DataStatePointType.Light:
                statePointViewModel.StatePointType = StatePointType.Light;
                break;
              // Any other data type faults the returned task with ArgumentOutOfRangeException.
              default:
                throw new ArgumentOutOfRangeException();
            }

            // Only the Off permission makes the point read-only here, unlike CanToggleStatePoint,
            // which requires one of two specific permissions.
            statePointViewModel.IsReadOnly = st.Permission.Equals(ServerPermission.Off);
            return statePointViewModel;
          });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies the delegate first, so a handler that unsubscribes between the check and the call
    /// cannot cause a null invoke; the event runs on whatever thread delivered the list.
    /// </summary>
    protected virtual void OnStatePointListUpdated(ListUpdatedEventArgs<StatePointViewModel> e)
    {
      EventHandler<ListUpdatedEventArgs<StatePointViewModel>> handler = this.StatePointListUpdated;
      logger.Trace($"Invoking {nameof(this.StatePointListUpdated)} event");
      handler?.Invoke(this, e);
    }

    private void StatePointService_SwitchListReceived(object sender,
      GenericListQueriedEventArgs<StatePointDto<bool>> e)
    {
      lock (resultUpdateLock)
      {
        logger.Info(
          "'{0}' state points received from AccessUser '{1}'",
          e.Content.Length,
          e.SystemId);
        // Only entries of the reporting system take part, so one user's list never removes another
        // user's points.
        var oldUserStatePoints =
          this.currentStatePoints.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();

        var newUserStatePoints = this.mapper.Map<StatePointDto<bool>[], StatePointViewModel[]>(e.Content);

        var newStatePoints = newUserStatePoints.Where(
            c => !oldUserStatePoints.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase)))
          .ToArray();

        var removedStatePoints = oldUserStatePoints.Where(
            c => !newUserStatePoints.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase)))
          .ToArray();

        // A point counts as changed when its key matches (ignoring case) and its value, its
        // display name (ignoring case) or its read-only flag differs.
        var changedStatePoints = newUserStatePoints.Where(
            c => oldUserStatePoints.Any(
              d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase)
                   && (!c.Value.Equals(d.Value) || !c.DisplayName.Equals(
                         d.DisplayName,
                         StringComparison.OrdinalIgnoreCase) || !c.IsReadOnly.Equals(d.IsReadOnly)
                                                             || !c.Value.Equals(d.Value))))
          .ToArray();

        foreach (var vm in newStatePoints)
        {
          logger.Trace("Adding StatePoint '{0}' to dictionary.", vm.Key);
          // The favorite flag is looked up only for new points; changed points keep the flag they
          // already have.
          vm.IsFavorite = this.favoriteHandler.IsFavorite(vm.Key);
          this.currentStatePoints.TryAdd(vm.Key, vm);
        }

        foreach (var vm in removedStatePoints)
        {
          if (!this.currentStatePoints.TryRemove(vm.Key, out var removed))
          {
            if (removed != null)
            {
              logger.Debug(
                "Unable to remove ContactViewModel '{0}_{1}' from the dictionary",
                removed.SystemId,
                removed.Key);
            }
          }
        }

        foreach (var vm in changedStatePoints)
        {
          if (this.currentStatePoints.ContainsKey(vm.Key))
          {
            var targetVm = this.currentStatePoints[vm.Key];

            targetVm.DisplayName = vm.DisplayName;
            // Clearing IsReadOnly before writing Value and restoring it afterwards means the Value
            // change is always observed with IsReadOnly false.
            targetVm.IsReadOnly = false;
            targetVm.Value = vm.Value;
            targetVm.IsReadOnly = vm.IsReadOnly;
          }
        }

        // Raised inside the lock, so a slow listener delays the processing of the next list.
        this.OnStatePointListUpdated(
          ListUpdatedEventArgs<StatePointViewModel>.Create(newStatePoints, removedStatePoints, changedStatePoints));
      }
    }

    /// <summary>
    /// Reuses the cached user when its Id matches; otherwise it searches AccessUsers and caches the
    /// result, which may be null, and returns whether a user was found.
    /// </summary>
    private bool GetPrimaryAccessUser(int systemId)
    {
      if (this.currentAccessUser != null && this.currentAccessUser.Id.Equals(systemId))
      {
        return true;
      }

      this.currentAccessUser = this.statePointService.AccessUsers.FirstOrDefault(id => id.Id.Equals(systemId));
      return this.currentAccessUser != null;
    }

    private void SubscriptionService_SwitchStatePointChanged(
      object sender,
      EventArgs<StatePointDto<bool>> e)
    {
      // Changes for points not yet in the dictionary, such as those arriving before the first
      // list, are dropped.
      if (!this.currentStatePoints.ContainsKey(e.Content.Key))
      {
        return;
      }

      // Off the UI thread, the same method is queued to the dispatcher with the same arguments,
      // and the key check runs again there.
      if (this.dispatcher.CheckAccess())
      {
        // Removing the timeout entry stops the pending fallback from overwriting this confirmed
        // value.
        this.timeoutService.Remove(e.Content.SystemId, e.Content.Address);

        logger.Trace("Setting state point of '{0}' to '{1}'", e.Content.Key, e.Content.Value);

        var statePoint = this.currentStatePoints[e.Content.Key];

        statePoint.Update(e.Content.Value);

        // A transitioning point is released: it becomes writable again and leaves the
        // transitioning state.
        if (statePoint.IsTransitioning)
        {
          statePoint.IsReadOnly = false;
          statePoint.IsTransitioning = false;
        }
      }
      else
      {
        this.dispatcher.BeginInvoke(
          new Action<object, EventArgs<StatePointDto<bool>>>(this.SubscriptionService_SwitchStatePointChanged),
          sender,
          e);
      }
    }

    private void TimeoutService_TimeoutReached(object sender, TimeoutReachedEventArgs e)
    {
      if (!this.currentStatePoints.ContainsKey(e.Key))
      {
        return;
      }

      if (this.dispatcher.CheckAccess())
      {
        logger.Trace("Setting state point of '{0}' to '{1}'", e.Key, e.Value);

        var statePoint = this.currentStatePoints[e.Key];

        // The cast throws if the reported value is not a bool; the entries added in this class are
        // always bools.
        statePoint.Update((bool)e.Value);

        if (statePoint.IsTransitioning)
        {
          statePoint.IsReadOnly = false;
          statePoint.IsTransitioning = false;
        }
      }
      else
      {
        this.dispatcher.BeginInvoke(
          new Action<object, TimeoutReachedEventArgs>(this.TimeoutService_TimeoutReached),
          sender,
          e);
      }
    }

    #endregion
  }
}
