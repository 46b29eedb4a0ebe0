/*
 * Keeps a thread-safe dictionary of door view models, keyed by "systemId_address", in step with
 * the state points reported by the data plugin. The constructor subscribes to the list-received
 * and state-changed events. Init adds the logged-in user's own door, and LoadDoormatics requests
 * lists whose replies are merged by StatePointService_DoormaticListReceived into additions,
 * removals and in-place updates, which are then announced through DoormaticListUpdated. Live value
 * changes are applied on the WPF dispatcher thread. SwitchDoormatic and CanToggleDoormatic share a
 * cached access user, and Reset clears that cache and the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using AutoMapper;

using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.DoormaticHandling
{
  internal class DoormaticHandler : IDoormaticHandler
  {
    #region Constructors

    /// <summary>
    /// Event subscriptions are made here, so list and value events can arrive as soon as the
    /// constructor returns, even before Init has run.
    /// </summary>
    public DoormaticHandler(
      IMapper mapper,
      IDataServiceFactory dataServiceFactory,
      IBusinessHandlerFactory businessHandlerFactory,
      AppCommons appCommons)
    {
      logger.Debug("Creating IDoormaticHandler instance.");

      this.mapper = mapper;
      this.statePointService = dataServiceFactory.CreateStatePointService();
      var subscriptionService = dataServiceFactory.CreateSubscriptionService();
      this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
      this.contactHandler = businessHandlerFactory.CreateContactHandler();

      this.statePointService.DoormaticListReceived += this.StatePointService_DoormaticListReceived;
      subscriptionService.DoormaticStatePointChanged += this.SubscriptionService_DoormaticStatePointChanged;

      // Placeholder for the user's own door, with system id -1 and an empty address (key "-1_"),
      // until Init fills in the master user's state point; its contact type follows the
      // application type.
      this.UserDoormaticViewModel = new DoormaticViewModel(-1, string.Empty)
      {
        IsReadOnly = true,
        IsUserDoormatic = true,
        ContactType = appCommons.ApplicationType == AppType.Asc ? ContactType.Asc : ContactType.Doormatic
      };
    }

    #endregion
    #region Fields

    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    private static readonly object collectionUpdateLock = new object();
    /// <summary>
    /// Values are the same instances handed out in events and through CurrentDoormatics, so updates
    /// are made by mutating them rather than swapping entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, DoormaticViewModel> currentDoormatics = new ConcurrentDictionary<string, DoormaticViewModel>();
    private readonly IMapper mapper;
    private readonly IStatePointService statePointService;
    private readonly IFavoriteHandler favoriteHandler;
    private readonly IContactHandler contactHandler;

    /// <summary>
    /// Cache written by GetPrimaryAccessUser and read by SwitchDoormatic and CanToggleDoormatic;
    /// Reset sets it back to null so the next call looks the user up again.
    /// </summary>
    private AccessUser currentAccessUser;
    /// <summary>
    /// Captured at construction, so the handler has to be created while a WPF Application exists.
    /// </summary>
    private readonly Dispatcher dispatcher = Application.Current.Dispatcher;

    #endregion

    #region Interface Implementations

    /// <inheritdoc />
    public event EventHandler<ListUpdatedEventArgs<DoormaticViewModel>> DoormaticListUpdated;

    /// <inheritdoc />
    public IReadOnlyCollection<DoormaticViewModel> CurrentDoormatics => this.currentDoormatics.Values.ToArray();

    public DoormaticViewModel UserDoormaticViewModel { get; private set; }

    /// <inheritdoc />
    public void Init()
    {
      // Runs in the background, so Init returns before the user's door has been filled in or
      // added.
      Task.Run(async () =>
      {
        var masterUser = this.statePointService.AccessUsers.FirstOrDefault(au => au.IsMaster);
        if (masterUser == null) return;

        // A state point of any other type than bool gives null through the cast, and the user's
        // door is then left as the placeholder.
        var statePoint = await this.statePointService.GetStatePoint(masterUser, masterUser.DoormaticAddress).ConfigureAwait(false) as StatePointDto<bool>;
        if (statePoint == null) return;

        this.UserDoormaticViewModel.Address = statePoint.Address;
        this.UserDoormaticViewModel.SystemId = statePoint.SystemId;
        // Only a Read permission makes it read-only; any other permission value leaves it
        // editable.
        this.UserDoormaticViewModel.IsReadOnly = statePoint.Permission.Equals(ServerPermission.Read);
        this.UserDoormaticViewModel.IsFavorite = this.favoriteHandler.IsFavorite(this.UserDoormaticViewModel.Key);
        this.UserDoormaticViewModel.Value = statePoint.Value;
        this.UserDoormaticViewModel.DisplayName = masterUser.DisplayName;

        // TryAdd leaves an existing entry with the same key in place, so a second Init or an
        // earlier list entry is not overwritten.
        this.currentDoormatics.TryAdd(this.UserDoormaticViewModel.Key, this.UserDoormaticViewModel);
      });
    }

    /// <inheritdoc />
    public void LoadDoormatics()
    {
      logger.Info("Update of DoormaticList requested.");

      Task.Run(() =>
      {
        var connectedUsers = this.statePointService.AccessUsers;
        // The 50 ms pause happens once, before the first request; later users are requested back
        // to back.
        var updateTiming = true;
        foreach (var user in connectedUsers)
        {
          if (updateTiming)
          {
            Thread.Sleep(50);
            updateTiming = false;
          }

          logger.Trace("Requesting DoormaticList for SystemId '{0}'", user.Id);
          this.statePointService.LoadList(user, StatePointTypeList.DoormaticList);
        }
      });
    }

    /// <inheritdoc />
    public void Reset()
    {
      this.currentAccessUser = null;
      this.currentDoormatics.Clear();
      // A new instance replaces the old one, and only the contact type carries over, so holders of
      // the previous object no longer see updates.
      this.UserDoormaticViewModel = new DoormaticViewModel(-1, string.Empty)
      {
        IsReadOnly = true,
        IsUserDoormatic = true,
        ContactType = this.UserDoormaticViewModel.ContactType,
      };
    }

    /// <inheritdoc />
    public async Task<bool> SwitchDoormatic(int systemId, string address, bool value)
    {
      if (!this.GetPrimaryAccessUser(systemId))
      {
        logger.Debug($"AccessUser with '{systemId}' does not exist.");
        return false;
      }

      // Reached only when the lookup succeeded, so currentAccessUser is non-null here.
      if (!this.currentAccessUser.IsConnected)
      {
        logger.Debug("User '{0}' is invalid or not connected", systemId);
        return false;
      }

      // Repeats the user lookup, which now hits the cache set just above, and then fetches the
      // state point to read its permission.
      if (!await this.CanToggleDoormatic(systemId, address).ConfigureAwait(false))
      {
        logger.Debug("Logged in user does not have permission to to toggle StatePoint '{1}_{0}'", address, systemId);
        return false;
      }

      var switchDto = new StatePointDto<bool>
      {
        Address = address,
        SystemId = systemId,
        Value = value,
      };

      // True means the request was issued, not that the door changed; the new value comes in
      // through the state-changed handler.
      this.statePointService.SetStatePoint(this.currentAccessUser, switchDto);
      return true;
    }

    /// <inheritdoc />
    public Task<bool> CanToggleDoormatic(int systemId, string address)
    {
      return Task.Run(async () =>
      {
        if (!this.GetPrimaryAccessUser(systemId)) return false;
        if (this.currentAccessUser == null || !this.currentAccessUser.IsConnected) return false;

        var sp = await this.statePointService.GetStatePoint(this.currentAccessUser, address).ConfigureAwait(false);
        logger.Trace("User has has '{1}' permission on doormatic statepoint '{1}'.", sp.Permission, sp.Key);

        // Only ReadWriteSwitch and ReadWriteExec allow toggling; Read and any other permission
        // give false.
        return sp.Permission.Equals(ServerPermission.ReadWriteSwitch) || sp.Permission.Equals(ServerPermission.ReadWriteExec);
      });
    }

    #endregion

    #region Methods

    protected virtual void OnDoormaticListUpdated(ListUpdatedEventArgs<DoormaticViewModel> e)
    {
      var handler = this.DoormaticListUpdated;
      logger.Trace("Invoking {0} event", nameof(this.DoormaticListUpdated));
      handler?.Invoke(this, e);
    }

    #endregion

    #region Event Handling

    private void SubscriptionService_DoormaticStatePointChanged(object sender, DataPlugin.Entities.EventArgs<StatePointDto<bool>> e)
    {
      // The dictionary uses its default case-sensitive comparer, so a key differing only in case
      // from a stored one is ignored here.
      if (!this.currentDoormatics.ContainsKey(e.Content.Key)) return;

      // Off the UI thread, the handler re-posts itself with the same arguments through
      // BeginInvoke, and the second call passes this check and applies the change asynchronously.
      if (this.dispatcher.CheckAccess())
      {
        logger.Trace("Setting doormatic of '{0}' to '{1}'", e.Content.Key, e.Content.Value);
        var doormatic = this.currentDoormatics[e.Content.Key];
        doormatic.Update(e.Content.Value);

        // An incoming value ends a pending switch: the door is made editable again and the flag is
        // cleared.
        if (doormatic.IsTransitioning)
        {
          doormatic.IsReadOnly = false;
          doormatic.IsTransitioning = false;
        }
      }
      else
      {
        this.dispatcher.BeginInvoke(new Action<object, DataPlugin.Entities.EventArgs<StatePointDto<bool>>>(this.SubscriptionService_DoormaticStatePointChanged), sender, e);
      }
    }

    private void StatePointService_DoormaticListReceived(object sender, GenericListQueriedEventArgs<StatePointDto<bool>> e)
    {
      // The lock is static, so lists from different users, and from any other instance, are merged
      // one at a time.
      lock (collectionUpdateLock)
      {
        logger.Info("'{0}' Doormatics received from AccessUser '{1}'", e.Content.Length, e.SystemId);
        // Only entries of the reporting system are compared, so lists from other systems stay
        // untouched.
        var oldDoormaticViewModels = this.currentDoormatics.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();
        var newDoormaticViwModels = this.mapper.Map<StatePointDto<bool>[], DoormaticViewModel[]>(e.Content);
        // Keys are compared case-insensitively. Example: old {1_a, 1_b}, new {1_b with a changed
        // value, 1_c} gives additions [1_c], obsolete [1_a] and replacements [1_b].
        var additions = newDoormaticViwModels.Where(c => !oldDoormaticViewModels.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();
        var obsolete = oldDoormaticViewModels.Where(c => !newDoormaticViwModels.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToList();
        var replacements = newDoormaticViwModels.Where(c => oldDoormaticViewModels.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) && (!c.Value.Equals(d.Value) || !c.DisplayName.Equals(d.DisplayName, StringComparison.OrdinalIgnoreCase) || !c.IsReadOnly.Equals(d.IsReadOnly)))).ToList();

        // Loop over all new doormatic entries to add them to the dictionary
        foreach (var addedDoormatic in additions)
        {
          // New entries get their favorite flag and a contact type, with Intern when the contact
          // handler finds no contact, before becoming visible in the dictionary.
          logger.Trace("Adding DoormaticViewModel '{0}' to dictionary.", addedDoormatic.Key);
          addedDoormatic.IsFavorite = this.favoriteHandler.IsFavorite(addedDoormatic.Key);
          var contactViewModel = this.contactHandler.ResolveContactViewModel(addedDoormatic.SystemId, addedDoormatic.EntityId);
          addedDoormatic.ContactType = contactViewModel?.ContactType ?? ContactType.Intern;
          this.currentDoormatics.TryAdd(addedDoormatic.Key, addedDoormatic);
        }

        // Loop over all doormatic entries that have to be removed from the dictionary because they do not exist anymore
        foreach (var obsoleteDoormatic in obsolete.ToArray())
        {
          // The user's own door is never removed. It is made read-only with value false and moved
          // from the obsolete list to the replacements, so listeners see a change instead of a
          // removal.
          if (obsoleteDoormatic.IsUserDoormatic)
          {
            obsoleteDoormatic.IsReadOnly = true;
            obsoleteDoormatic.Update(false);
            obsolete.Remove(obsoleteDoormatic);
            replacements.Add(obsoleteDoormatic);
          }
          else if (!this.currentDoormatics.TryRemove(obsoleteDoormatic.Key, out var removedDoormatic) && removedDoormatic != null)
          {
            logger.Debug("Unable to remove DoormaticViewModel '{0}_{1}' from the dictionary", removedDoormatic.SystemId, removedDoormatic.Key);
          }
        }

        // Existing instances are updated in place. A replacement whose key matches only
        // case-insensitively fails the exact ContainsKey check and is skipped.
        foreach (var replacementDoormatic in replacements)
        {
          if (this.currentDoormatics.ContainsKey(replacementDoormatic.Key))
          {
            var doormatic = this.currentDoormatics[replacementDoormatic.Key];
            doormatic.DisplayName = replacementDoormatic.DisplayName;
            doormatic.IsReadOnly = replacementDoormatic.IsReadOnly;
            doormatic.Update(replacementDoormatic.Value);
          }
        }

        // Raised while the lock is still held, with the same arrays used for the merge.
        this.OnDoormaticListUpdated(ListUpdatedEventArgs<DoormaticViewModel>.Create(additions, obsolete, replacements));
      }
    }

    #endregion

    /// <summary>
    /// Caches the match, and later calls for the same systemId return true without a new lookup.
    /// </summary>
    private bool GetPrimaryAccessUser(int systemId)
    {
      // Without this cache hit, every call scans the access users and overwrites the cache, even
      // when no user matches.
      if (this.currentAccessUser != null && this.currentAccessUser.Id.Equals(systemId)) return true;

      this.currentAccessUser = this.statePointService.AccessUsers.FirstOrDefault(id => id.Id.Equals(systemId));
      return this.currentAccessUser != null;
    }
  }
}
