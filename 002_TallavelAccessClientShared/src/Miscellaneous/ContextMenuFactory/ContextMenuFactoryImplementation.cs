  /*
   * Builds the context menus that the client shows for calls, contacts, cameras, stored images,
   * call records, voice mail records, automation points, call reroutings, door functions, away
   * states and favorites. Each overload makes one command whose lambda branches on the clicked
   * item's ContextAction and passes the work to a handler taken from the session container. It
   * then fills a fresh list with items whose presence depends on session rights, application
   * settings and the current state of the view model. Labels come from translation keys. Which
   * items appear is fixed when the menu is built, but the commands read handlers and current
   * values again when they run.
   */
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Gu.Localization;
  using Ninject.Extensions.Logging;
  using Tallavel.Access.ClientShared.ComponentModel;
  using Tallavel.Access.DomainLogic.ComponentModel;
  using Tallavel.Access.DomainLogic.Controller;
  using Tallavel.Access.DomainLogic.Handler;
  using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
  using Tallavel.Access.DomainLogic.Handler.AwayHandler;
  using Tallavel.Access.DomainLogic.Handler.CallHandler;
  using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
  using Tallavel.Access.DomainLogic.Handler.CameraHandler;
  using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
  using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
  using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
  using Tallavel.Access.DomainLogic.Handler.VCardHandler;
  using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
  using Tallavel.Access.Localization.SupportedLanguages;

  namespace Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;

  /// <summary>
  /// Keeps no state of its own besides the three injected objects, so every call to an overload
  /// builds a new list and a new command. LoggingBase supplies the Logger that the commands use to
  /// trace calls, door releases and failures.
  /// </summary>
  internal class ContextMenuFactoryImplementation : LoggingBase, IContextMenuFactory
  {
      /// <summary>
      /// Read for IsCtiClient, which hides call-control items, and for CanEditAddressBook, which
      /// decides whether contact update and delete items appear.
      /// </summary>
      private readonly SessionData                     sessionData_;
      /// <summary>
      /// Only ApplicationSettings.EnableFavorites is read here; it gates the add/remove favorite
      /// items in most menus.
      /// </summary>
      private readonly SharedData                      sharedData_;
      /// <summary>
      /// Source of every handler. Commands call its getters each time they run rather than caching
      /// the handler, so they always use whatever the container returns at that moment.
      /// </summary>
      private readonly ISessionContainer               sessionContainer_;

      /// <summary>
      /// Stores the collaborators without checking them for null; the logger goes to the base
      /// class, which exposes it as Logger.
      /// </summary>
      public ContextMenuFactoryImplementation(
          ILogger logger,
          SessionData sessionData,
          SharedData sharedData,
          ISessionContainer sessionContainer
      ) : base(logger)
      {
          sessionData_      = sessionData;
          sharedData_       = sharedData;
          sessionContainer_ = sessionContainer;
      }

    #region IContextMenuFactory interface implementation

      /// <summary>
      /// Builds the menu for a call, first with call-control items that depend on the call state
      /// and then with the light and door items taken from the call's addresses.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<CallViewModel>> CreateContextMenu(
          CallViewModel callViewModel
      )
      {
          // A null call yields the shared empty array instead of a list, so callers can always
          // iterate the result.
          if (callViewModel == null)
          {
              return Array.Empty<DynamicContextMenuItem<CallViewModel>>();
          }

          // One command serves every item of this menu; the item it receives carries both the
          // chosen action and the call, so the same lambda can hang up, accept, hold, activate or
          // switch automation.
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<CallViewModel>>(
              contextMenuItem =>
              {
                  // Both handlers are fetched on each execution, even though only one is used per
                  // action.
                  var callHandler       = sessionContainer_.GetCallHandler();
                  var automationHandler = sessionContainer_.GetAutomationHandler();

                  switch (contextMenuItem.ContextAction)
                  {
                      // Ending and rejecting both go through HangUpCall; the two actions differ
                      // only in the label and state under which they are offered.
                      case AvailableContextAction.EndCall:
                          callHandler.HangUpCall(contextMenuItem.Item);
                          break;

                      case AvailableContextAction.AcceptCall:
                          callHandler.AcceptCall(contextMenuItem.Item);
                          break;

                      case AvailableContextAction.RejectCall:
                          callHandler.HangUpCall(contextMenuItem.Item);
                          break;

                      case AvailableContextAction.HoldCall:
                          callHandler.HoldCall(contextMenuItem.Item);
                          break;

                      case AvailableContextAction.ActivateCall:
                          callHandler.ActivateCall(contextMenuItem.Item);
                          break;

                      // Wraps the call's light address in a new AutomationViewModel so the
                      // automation handler can switch it; the menu adds this item only when
                      // LightAddress is non-empty.
                      case AvailableContextAction.TriggerLight:
                          automationHandler.SwitchAutomationItem(
                              new AutomationViewModel(contextMenuItem.Item.LightAddress));
                          break;

                      // Same as the light, but with OpenerAddress.
                      case AvailableContextAction.TriggerDoorRelease:
                          automationHandler.SwitchAutomationItem(
                              new AutomationViewModel(contextMenuItem.Item.OpenerAddress));
                          break;
                  }
              });

          var contextMenuItems = new List<DynamicContextMenuItem<CallViewModel>>();
          // This handler is used only to ask whether accept, hold or activate are currently
          // possible; the command fetches its own copy when it runs.
          var callHandler      = sessionContainer_.GetCallHandler();

          // A CTI client gets no call-control items at all; the light and door items below are
          // still offered, so its menu may hold between zero and two entries.
          if (sessionData_.IsCtiClient == false)
          {
              // Any state not handled below adds nothing, because the switch has no default
              // branch.
              switch (callViewModel.State)
              {
                  // Disconnected and active calls get no call-control entry.
                  case CallViewModelState.Disconnected:
                  case CallViewModelState.Active:
                      break;

                  // A ringing call is offered only the "FinishCall" item, which maps to EndCall.
                  case CallViewModelState.Ringing:
                  {
                      var tranlation = Translator<UIStrings>.Translate("FinishCall");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<CallViewModel>(AvailableContextAction.EndCall,
                                                                    tranlation,
                                                                    menuItemAction,
                                                                    callViewModel));
                  }
                      break;

                  // For a dialing call, accept is added only when the handler allows it, and
                  // decline is always added. Example: CanAcceptCall returns false, so the menu has
                  // one entry, RejectCall.
                  case CallViewModelState.Dialing:
                  {
                      if (callHandler.CanAcceptCall(callViewModel))
                      {
                          var tranlation = Translator<UIStrings>.Translate("AcceptCall");
                          contextMenuItems.Add(
                              new DynamicContextMenuItem<CallViewModel>(
                                  AvailableContextAction.AcceptCall,
                                  tranlation,
                                  menuItemAction,
                                  callViewModel));
                      }

                      var tranlation2 = Translator<UIStrings>.Translate("DeclineCall");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<CallViewModel>(
                              AvailableContextAction.RejectCall, tranlation2, menuItemAction,
                              callViewModel));
                  }
                      break;

                  // A call in progress may be put on hold if the handler allows it and can always
                  // be ended; the hold item is labelled with the "ForwardModeCall" key.
                  case CallViewModelState.InCall:
                  {
                      if (callHandler.CanHoldCall(callViewModel))
                      {
                          var tranlation = Translator<UIStrings>.Translate("ForwardModeCall");
                          contextMenuItems.Add(
                              new DynamicContextMenuItem<CallViewModel>(
                                  AvailableContextAction.HoldCall, tranlation, menuItemAction,
                                  callViewModel));
                      }

                      var tranlation2 = Translator<UIStrings>.Translate("FinishCall");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<CallViewModel>(AvailableContextAction.EndCall,
                                                                    tranlation2,
                                                                    menuItemAction,
                                                                    callViewModel));
                  }
                      break;

                  // A held call may be resumed through ActivateCall if the handler allows it and
                  // can always be ended.
                  case CallViewModelState.Held:
                  {
                      if (callHandler.CanActivateCall(callViewModel))
                      {
                          var tranlation = Translator<UIStrings>.Translate("UnholdCall");
                          contextMenuItems.Add(
                              new DynamicContextMenuItem<CallViewModel>(
                                  AvailableContextAction.ActivateCall, tranlation, menuItemAction,
                                  callViewModel));
                      }

                      var tranlation2 = Translator<UIStrings>.Translate("FinishCall");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<CallViewModel>(AvailableContextAction.EndCall,
                                                                    tranlation2,
                                                                    menuItemAction,
                                                                    callViewModel));
                  }
                      break;
              }
          }

          // Added after the state-dependent items, so when present it always follows them; it does
          // not depend on the CTI flag or the call state.
          if (string.IsNullOrEmpty(callViewModel.LightAddress) == false)
          {
              var tranlation = Translator<UIStrings>.Translate("SwitchDoorLight");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CallViewModel>(AvailableContextAction.TriggerLight,
                                                            tranlation, menuItemAction,
                                                            callViewModel));
          }

          // The door item comes last and needs a non-empty OpenerAddress.
          if (string.IsNullOrEmpty(callViewModel.OpenerAddress) == false)
          {
              var tranlation = Translator<UIStrings>.Translate("OpenDoor");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CallViewModel>(
                      AvailableContextAction.TriggerDoorRelease, tranlation, menuItemAction,
                      callViewModel));
          }

          // Returns a read-only wrapper so callers cannot add or remove entries.
          return contextMenuItems.AsReadOnly();
      }


      /// <summary>
      /// Builds the menu for a contact card: call, door and light items for residents, a favorite
      /// toggle, and, inside the address book, update and delete entries that are handed back to
      /// the caller's delegate.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<VCardViewModel>> CreateContextMenu(
          VCardViewModel contextItem,
          bool isAddressBook = false,
          Action<AvailableContextAction,
              VCardViewModel> specialActionDelegate = null
      )
      {
          // A null card yields the shared empty array.
          if (contextItem == null)
          {
              return Array.Empty<DynamicContextMenuItem<VCardViewModel>>();
          }

          // Update needs the address-book edit right and a card that is not the SelfChip type.
          bool CanUpdateVCard(VCardViewModel viewModel)
          {
              if (sessionData_.CanEditAddressBook == false)
              {
                  return false;
              }

              // The property pattern also fails on a null card, so null yields false without a
              // separate check.
              return viewModel is
                  {
                      EntityType: not VCardViewModelType.SelfChip
                  };
          }

          // Delete needs the edit right and a non-null, non-SelfChip card; guests can always be
          // deleted, and other types only when HasAddOns is true. Example: a Resident with
          // HasAddOns false gets no Delete item even with the edit right.
          bool CanDeleteVCard(VCardViewModel viewModel)
          {
              if (sessionData_.CanEditAddressBook == false ||
                  viewModel == null)
              {
                  return false;
              }

              if (viewModel.EntityType == VCardViewModelType.SelfChip)
              {
                  return false;
              }

              if (viewModel.EntityType == VCardViewModelType.Guest)
              {
                  return true;
              }

              return viewModel.EntityType != VCardViewModelType.Guest && viewModel.HasAddOns;
          }

          // Shared command for every item of this menu; it first drops calls that have no item or
          // no card.
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<VCardViewModel>>(
              contextMenuItem =>
              {
                  var vCardViewModel    = contextMenuItem?.Item;
                  if (vCardViewModel == null)
                  {
                      return;
                  }

                  // All three handlers are fetched on each execution, although each action uses
                  // only one of them.
                  var callHandler       = sessionContainer_.GetCallHandler();
                  var automationHandler = sessionContainer_.GetAutomationHandler();
                  var vCardHandler      = sessionContainer_.GetVCardHandler();

                  switch (contextMenuItem.ContextAction)
                  {
                      // Dials the card's CallNumber without asking CanCall again; the check was
                      // made when the item was added.
                      case AvailableContextAction.InitiateCall:
                          Logger.Debug("Initiating call to '{0}'", vCardViewModel.CallNumber);
                          callHandler.InitiateCall(vCardViewModel.CallNumber);
                          break;

                      case AvailableContextAction.TriggerDoorRelease:
                      {
                          // Prefers OpenerAddress and falls back to AltOpenerAddress when it is
                          // null or empty. Example: OpenerAddress empty and AltOpenerAddress set,
                          // so the alternative address is switched.
                          var doorAddress = string.IsNullOrEmpty(vCardViewModel.OpenerAddress)
                              ? vCardViewModel.AltOpenerAddress
                              : vCardViewModel.OpenerAddress;

                          if (string.IsNullOrEmpty(doorAddress) == false)
                          {
                              Logger.Debug("Triggering door release '{0}'", doorAddress);
                              automationHandler.SwitchAutomationItem(
                                  new AutomationViewModel(doorAddress));
                          }
                          else
                          {
                              // Reached only when both opener addresses are empty; the command
                              // then logs a warning and switches nothing.
                              Logger.Warn("No door release address available for '{0}'",
                                          vCardViewModel);
                          }
                      }
                          break;

                      case AvailableContextAction.TriggerLight:
                      {
                          // The item is added only for non-empty LightAddress, but the command
                          // checks again and warns instead of switching an empty address.
                          if (string.IsNullOrEmpty(vCardViewModel.LightAddress) == false)
                          {
                              Logger.Debug("Triggering door release '{0}'",
                                           vCardViewModel.LightAddress);
                              automationHandler.SwitchAutomationItem(
                                  new AutomationViewModel(vCardViewModel.LightAddress));
                          }
                          else
                          {
                              Logger.Warn("No door light address available for '{0}'",
                                          vCardViewModel);
                          }
                      }
                          break;

                      // The flag on the view model is set before the handler is called, so the
                      // view reflects the change whatever the handler does.
                      case AvailableContextAction.AddToFavorites:
                          vCardViewModel.IsFavorite = true;
                          vCardHandler.AddToFavorites(vCardViewModel);
                          break;

                      case AvailableContextAction.RemoveFromFavorites:
                          vCardViewModel.IsFavorite = false;
                          vCardHandler.RemoveFromFavorites(vCardViewModel);
                          break;

                      // Update and delete are not carried out here: the delegate given to the
                      // factory receives the action and the card. When no delegate was given, the
                      // item does nothing.
                      case AvailableContextAction.UpdateContact:
                      case AvailableContextAction.DeleteContact:
                          var action = contextMenuItem.SpecialActionDelegate;
                          action?.Invoke(contextMenuItem.ContextAction, contextMenuItem.Item);
                          break;
                  }
              });

          var contextMenuItems = new List<DynamicContextMenuItem<VCardViewModel>>();

          var callHandler      = sessionContainer_.GetCallHandler();

          var vCardViewModel = contextItem;

          // Whether a call is possible depends on both the card's entity type and its number, as
          // judged by the call handler.
          if (callHandler.CanCall(contextItem.EntityType,
                                  vCardViewModel.CallNumber))
          {
              var tranlation = Translator<UIStrings>.Translate("Call");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<VCardViewModel>(AvailableContextAction.InitiateCall,
                                                             tranlation,
                                                             menuItemAction,
                                                             contextItem));
          }

          Logger.Trace("Start building context menu...");
          // Door and light items are offered only for Resident cards; other types get only call,
          // favorite and address-book items.
          if (vCardViewModel.EntityType == VCardViewModelType.Resident)
          {
              // Either opener address is enough here, matching the fallback the command uses when
              // it runs.
              if (string.IsNullOrEmpty(vCardViewModel.OpenerAddress) == false ||
                  string.IsNullOrEmpty(vCardViewModel.AltOpenerAddress) == false)
              {
                  var tranlation = Translator<UIStrings>.Translate("OpenDoor");
                  contextMenuItems.Add(
                      new DynamicContextMenuItem<VCardViewModel>(
                          AvailableContextAction.TriggerDoorRelease, tranlation, menuItemAction,
                          contextItem));
              }

              if (string.IsNullOrEmpty(vCardViewModel.LightAddress) == false)
              {
                  var tranlation = Translator<UIStrings>.Translate("SwitchDoorLight");
                  contextMenuItems.Add(
                      new DynamicContextMenuItem<VCardViewModel>(AvailableContextAction.TriggerLight,
                                                                 tranlation, menuItemAction,
                                                                 contextItem));
              }
          }

          // The favorite item is a single toggle: its action and label follow the card's current
          // IsFavorite value.
          if (sharedData_.ApplicationSettings.EnableFavorites)
          {
              var actionType = AvailableContextAction.AddToFavorites;
              var text       = "AddToFavorites";

              if (vCardViewModel.IsFavorite)
              {
                  actionType = AvailableContextAction.RemoveFromFavorites;
                  text       = "RemoveFromFavorites";
              }

              var tranlation = Translator<UIStrings>.Translate(text);
              contextMenuItems.Add(new DynamicContextMenuItem<VCardViewModel>(
                                       actionType,
                                       tranlation,
                                       menuItemAction,
                                       contextItem));
          }

          // Update and delete appear only when the caller says the menu belongs to the address
          // book, and both carry the caller's delegate.
          if (isAddressBook)
          {
              if (CanUpdateVCard(vCardViewModel))
              {
                  // This label is used as given, not looked up through the translator like the
                  // other labels.
                  string text                 = "Update contact";
                  var    updateVCardMenuItems = new DynamicContextMenuItem<VCardViewModel>(
                      AvailableContextAction.UpdateContact,
                      text,
                      menuItemAction,
                      contextItem)
                  {
                      SpecialActionDelegate = specialActionDelegate
                  };

                  contextMenuItems.Add(updateVCardMenuItems);
              }

              // Delete uses the same delegate as update; the caller tells them apart by the action
              // it receives.
              if (CanDeleteVCard(vCardViewModel))
              {
                  var tranlation          = Translator<UIStrings>.Translate("DeleteContact");
                  var deleteVCardMenuItem = new DynamicContextMenuItem<VCardViewModel>(
                      AvailableContextAction.DeleteContact,
                      tranlation,
                      menuItemAction,
                      contextItem)
                  {
                      SpecialActionDelegate = specialActionDelegate
                  };

                  contextMenuItems.Add(deleteVCardMenuItem);
              }
          }

          Logger.Trace("building context menu finished.");
          return contextMenuItems.AsReadOnly();
      }


      /// <summary>
      /// Builds the menu for a live camera: an optional snapshot item, then call, light and door
      /// items when a door card points to this camera.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<CameraViewModel>> CreateContextMenu(
          CameraViewModel cameraViewModel,
          bool isSnapshotPossible
      )
      {
          // Shared command; each execution finds the matching door card again, so it acts on the
          // card list as it is at click time.
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<CameraViewModel>>(
              contextMenuItem =>
              {
                  var callHandler = sessionContainer_.GetCallHandler();
                  // First card with IsDoor set and a CameraEntityId equal to the camera's Key;
                  // null when none matches.
                  var vCardModel = sessionContainer_.GetVCardHandler()
                                                    .VCards.FirstOrDefault(
                                                         x => x.IsDoor &&
                                                              x.CameraEntityId ==
                                                              contextMenuItem.Item.Key);

                  switch (contextMenuItem.ContextAction)
                  {
                      // Needs a matching card and the handler's consent at click time; otherwise
                      // nothing happens.
                      case AvailableContextAction.InitiateCall:
                          // ReSharper disable once InvertIf
                          if (vCardModel != null && 
                              callHandler.CanCall(vCardModel.CallNumber))
                          {
                              callHandler.InitiateCall(vCardModel.CallNumber);
                          }
                          break;

                      // Tries OpenerAddress first and then AltOpenerAddress; with no card or no
                      // address the click does nothing and logs nothing.
                      case AvailableContextAction.TriggerDoorRelease:
                          // ReSharper disable once InvertIf
                          if (vCardModel != null)
                          {
                              var automationHandler = sessionContainer_.GetAutomationHandler();

                              if (string.IsNullOrEmpty(vCardModel.OpenerAddress) == false)
                              {
                                  automationHandler.SwitchAutomationItem(
                                      new AutomationViewModel(vCardModel.OpenerAddress));
                              }
                              else if (string.IsNullOrEmpty(vCardModel.AltOpenerAddress)==false)
                              {
                                  automationHandler.SwitchAutomationItem(
                                      new AutomationViewModel(vCardModel.AltOpenerAddress));
                              }
                          }
                          break;

                      case AvailableContextAction.TriggerLight:
                          // ReSharper disable once InvertIf
                          if (vCardModel != null)
                          {
                              var automationHandler = sessionContainer_.GetAutomationHandler();

                              if (string.IsNullOrEmpty(vCardModel.LightAddress) == false)
                              {
                                  automationHandler.SwitchAutomationItem(
                                      new AutomationViewModel(vCardModel.LightAddress));
                              }
                          }
                          break;

                      // A snapshot needs only the camera's Key, so it works even when no door card
                      // matches the camera.
                      case AvailableContextAction.TriggerImageMemory:
                          var imageMemoryHandler = sessionContainer_.GetImageMemoryHandler();
                          imageMemoryHandler.TriggerImageMemory(contextMenuItem.Item.Key);
                          break;
                  }
              });

          var contextMenuItems = new List<DynamicContextMenuItem<CameraViewModel>>();

          // The snapshot item comes first when the caller reports that a snapshot is possible.
          if (isSnapshotPossible)
          {
              var tranlation = Translator<UIStrings>.Translate("MakeSnapshot");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CameraViewModel>(
                      AvailableContextAction.TriggerImageMemory, tranlation, menuItemAction,
                      cameraViewModel));
          }

          // Same lookup as in the command, used here to decide which door-related items to show.
          var vCardViewModel = sessionContainer_.GetVCardHandler()
                                                    .VCards.FirstOrDefault(
                                                         x => x.IsDoor               &&
                                                              x.CameraEntityId == cameraViewModel.Key);


          if (vCardViewModel != null)
          {
              var callHandler = sessionContainer_.GetCallHandler();

              // Unlike the other menus, calling from a camera also requires the card to be in the
              // Available status.
              if (vCardViewModel.VCardStatus    == VCardViewModelStatus.Available &&
                  callHandler.CanCall(vCardViewModel.CallNumber))
              {
                  var tranlation = Translator<UIStrings>.Translate("Call");
                  contextMenuItems.Add(
                      new DynamicContextMenuItem<CameraViewModel>(
                          AvailableContextAction.InitiateCall, tranlation, menuItemAction,
                          cameraViewModel));
              }

              // Here the light item comes before the door item, the reverse of the order in the
              // contact menu.
              if (string.IsNullOrEmpty(vCardViewModel.LightAddress) == false)
              {
                  var tranlation = Translator<UIStrings>.Translate("SwitchDoorLight");
                  contextMenuItems.Add(
                      new DynamicContextMenuItem<CameraViewModel>(AvailableContextAction.TriggerLight,
                                                                 tranlation, menuItemAction,
                                                                 cameraViewModel));
              }

              if (string.IsNullOrEmpty(vCardViewModel.OpenerAddress) == false ||
                  string.IsNullOrEmpty(vCardViewModel.AltOpenerAddress) == false)
              {
                  var tranlation = Translator<UIStrings>.Translate("OpenDoor");
                  contextMenuItems.Add(
                      new DynamicContextMenuItem<CameraViewModel>(
                          AvailableContextAction.TriggerDoorRelease, tranlation, menuItemAction,
                          cameraViewModel));
              }
          }

          // Returns the list itself rather than a read-only wrapper.
          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for a camera in a list: favorite and scan toggles, and, when custom
      /// sorting is on, move items that reorder the given collection and then run the callback.
      /// </summary>
      public IEnumerable<DynamicContextMenuItem<CameraViewModel>> CreateContextMenu(
          CameraViewModel                     contextItem,
          bool                                isScanListContextMenu,
          bool                                isCustomSortEnabled,
          ObservableCollection<CameraViewModel>      sourceCollection,
          Action                              listUpdateCallback
      )
      {
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<CameraViewModel>>(
              contextMenuItem =>
              {
                  // Calls without an item are ignored.
                  if (contextMenuItem?.Item == null)
                  {
                      return;
                  }

                  var cameraHandler = sessionContainer_.GetCameraHandler();
                  var cameraViewModel  = contextMenuItem.Item;

                  // The position is read when the command runs, not when the menu was built, so
                  // moves act on where the camera is now.
                  var currentIndex = sourceCollection.IndexOf(cameraViewModel);
                  var lastIndex    = sourceCollection.Count - 1;

                  switch (contextMenuItem.ContextAction)
                  {
                      case AvailableContextAction.AddToFavorites:
                          cameraViewModel.IsFavorite = true;
                          cameraHandler.AddToFavorites(cameraViewModel);
                          break;

                      case AvailableContextAction.RemoveFromFavorites:
                          cameraViewModel.IsFavorite = false;
                          cameraHandler.RemoveFromFavorites(cameraViewModel);
                          break;
                      
                      // Moves the camera to the first slot and then runs the callback so the
                      // caller can react to the new order.
                      case AvailableContextAction.MoveToTop:
                          // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
                          sourceCollection.Move(currentIndex, 0);
                          listUpdateCallback?.Invoke();
                          break;
                      
                      case AvailableContextAction.MoveOneUp:
                          // Already first, so there is no move and no callback.
                          if (currentIndex <= 0)
                          {
                              break;
                          }

                          sourceCollection.Move(currentIndex, currentIndex - 1);
                          listUpdateCallback?.Invoke();
                          break;
                      
                      case AvailableContextAction.MoveOneDown:
                          // Already last, so nothing happens. Example: three cameras, clicked
                          // camera at index 2, lastIndex 2, no move.
                          if (currentIndex >= lastIndex)
                          {
                              break;
                          }

                          sourceCollection.Move(currentIndex, currentIndex + 1);
                          listUpdateCallback?.Invoke();
                          break;
                      
                      // Moves the camera to lastIndex, the final slot, then runs the callback.
                      case AvailableContextAction.MoveToBottom:
                          // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
                          // ReSharper disable once AssignNullToNotNullAttribute
                          sourceCollection.Move(currentIndex, lastIndex);
                          listUpdateCallback?.Invoke();
                          break;

                      // Scan membership only changes the flag on the view model; no handler is
                      // called and the callback is not run.
                      case AvailableContextAction.RemoveFromScan:
                          cameraViewModel.IsScanned = false;
                          break;

                      case AvailableContextAction.AddToScan:
                          cameraViewModel.IsScanned = true;
                          break;
                  }
              });

          var contextMenuItems = new List<DynamicContextMenuItem<CameraViewModel>>();

          // Favorite toggle, chosen by the camera's current IsFavorite value, as in the other
          // menus.
          if (sharedData_.ApplicationSettings.EnableFavorites)
          {
              var actionType = AvailableContextAction.AddToFavorites;
              var text = "AddToFavorites";

              if (contextItem.IsFavorite)
              {
                  actionType = AvailableContextAction.RemoveFromFavorites;
                  text = "RemoveFromFavorites";
              }

              var tranlation = Translator<UIStrings>.Translate(text);
              contextMenuItems.Add(new DynamicContextMenuItem<CameraViewModel>(
                                       actionType,
                                       tranlation,
                                       menuItemAction,
                                       contextItem));
          }

          // Scan toggle, offered only when the caller builds the scan-list menu; it is chosen by
          // IsScanned.
          if (isScanListContextMenu)
          {
              var actionType = AvailableContextAction.AddToScan;
              var text = "AddToScanList";

              if (contextItem.IsScanned)
              {
                  actionType = AvailableContextAction.RemoveFromScan;
                  text = "RemoveFromScanList";
              }

              var translation = Translator<UIStrings>.Translate(text);
              contextMenuItems.Add(new DynamicContextMenuItem<CameraViewModel>(
                                       actionType,
                                       translation,
                                       menuItemAction,
                                       contextItem));
          }

          // Without custom sorting, the menu stops after the favorite and scan items.
          if (isCustomSortEnabled == false)
          {
              return contextMenuItems;
          }
          
          // IndexOf returns -1 when the camera is not in the collection, and then neither pair of
          // move items is added.
          var positionInCollection = sourceCollection.IndexOf(contextItem);
                      
          // Upward moves only make sense below the top. Example: index 1 in a list of three adds
          // MoveToTop and MoveOneUp.
          if (positionInCollection > 0)
          {
              var tranlation = Translator<UIStrings>.Translate("MoveToTop");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CameraViewModel>(AvailableContextAction.MoveToTop,
                                                             tranlation, menuItemAction,
                                                             contextItem));
              
              
              tranlation = Translator<UIStrings>.Translate("MoveOneUp");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CameraViewModel>(AvailableContextAction.MoveOneUp,
                                                             tranlation, menuItemAction,
                                                             contextItem));
          }

          // Downward moves need a later slot. Example: index 1 in a list of three passes because 2
          // < 3, adding MoveOneDown and MoveToBottom; index 2 fails, and a one-item list gets no
          // move items at all.
          if (positionInCollection >= 0 && positionInCollection + 1 < sourceCollection.Count)
          {
              var tranlation = Translator<UIStrings>.Translate("MoveOneDown");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CameraViewModel>(AvailableContextAction.MoveOneDown,
                                                             tranlation, menuItemAction,
                                                             contextItem));

              tranlation = Translator<UIStrings>.Translate("MoveToBottom");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CameraViewModel>(AvailableContextAction.MoveToBottom,
                                                             tranlation, menuItemAction,
                                                             contextItem));
          }                 
                      
          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for a stored image: Save when the caller can supply a path, and Delete in
      /// every case.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<ImageMemoryViewModel>> CreateContextMenu(
          ImageMemoryViewModel contextItem,
          Func<ImageMemoryViewModel, string> getSavePathDelegate
      )
      {
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<ImageMemoryViewModel>>(
              contextMenuItem =>
              {
                  var imageMemoryHandler = sessionContainer_.GetImageMemoryHandler();

                  switch (contextMenuItem.ContextAction)
                  {
                      // The path is requested from the caller's delegate at click time. The image
                      // and path go in as ref locals, so any value the handler writes back is not
                      // kept.
                      case AvailableContextAction.SaveAs:
                      {
                          var filePath             = getSavePathDelegate(contextMenuItem.Item);
                          var imageMemoryViewModel = contextMenuItem.Item;
                          imageMemoryHandler.SaveImageViewModelAs(ref imageMemoryViewModel, ref filePath);
                      }
                          break;

                      // The handler removes records in batches, so the single image is wrapped in
                      // a one-element read-only list.
                      case AvailableContextAction.Delete:
                      {
                          var removeItemList = new List<ImageMemoryViewModel> { contextMenuItem.Item };
                          var readonlyList   = removeItemList.AsReadOnly();

                          imageMemoryHandler.RemoveImageMemoryRecords(ref readonlyList);
                      }
                          break;
                  }
              });

          var contextMenuItems = new List<DynamicContextMenuItem<ImageMemoryViewModel>>();

          // A null delegate means the caller cannot pick a path, so no Save item is offered.
          if (getSavePathDelegate != null)
          {
              var tranlation = Translator<UIStrings>.Translate("Save");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<ImageMemoryViewModel>(AvailableContextAction.SaveAs,
                                                                   tranlation, menuItemAction,
                                                                   contextItem));
          }

          // Delete is always offered; its label uses the "DeleteMessage" key, as in the record
          // menus.
          var translation = Translator<UIStrings>.Translate("DeleteMessage");
          contextMenuItems.Add(
              new DynamicContextMenuItem<ImageMemoryViewModel>(AvailableContextAction.Delete,
                                                               translation, menuItemAction,
                                                               contextItem));

          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for a call detail record; the command runs ExecuteCddContextAction instead
      /// of a lambda.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<CallDetailRecordViewModel>> CreateContextMenu(
          CallDetailRecordViewModel contextItem
      )
      {
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<CallDetailRecordViewModel>>(
              ExecuteCddContextAction);

          var contextMenuItems = new List<DynamicContextMenuItem<CallDetailRecordViewModel>>();

          var callHandler = sessionContainer_.GetCallHandler();

          // The Call item appears only when the handler accepts the record's number;
          // ExecuteCddContextAction checks this again when clicked.
          if (callHandler.CanCall(contextItem.CallNumber))
          {
              var tranlation = Translator<UIStrings>.Translate("Call");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CallDetailRecordViewModel>(
                      AvailableContextAction.InitiateCall, tranlation, menuItemAction,
                      contextItem));
          }

          // Delete is always present, so this menu has one or two entries.
          var translation = Translator<UIStrings>.Translate("DeleteMessage");
          contextMenuItems.Add(
              new DynamicContextMenuItem<CallDetailRecordViewModel>(
                  AvailableContextAction.Delete, translation, menuItemAction, contextItem));

          return contextMenuItems;
      }


      /// <summary>
      /// Same layout as the call detail record menu, with ExecuteVmrContextAction as the command.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<VoiceMailRecordViewModel>> CreateContextMenu(
          VoiceMailRecordViewModel contextItem
      )
      {
          var menuItemAction = new SmartRelayCommand<DynamicContextMenuItem<VoiceMailRecordViewModel>>(
              ExecuteVmrContextAction);

          var contextMenuItems = new List<DynamicContextMenuItem<VoiceMailRecordViewModel>>();

          var callHandler = sessionContainer_.GetCallHandler();

          // Call item only for a number the handler accepts; it is checked again on click.
          if (callHandler.CanCall(contextItem.CallNumber))
          {
              var tranlation = Translator<UIStrings>.Translate("Call");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<VoiceMailRecordViewModel>(
                      AvailableContextAction.InitiateCall, tranlation, menuItemAction, contextItem));
          }

          // Delete is always the last entry.
          var translation = Translator<UIStrings>.Translate("DeleteMessage");
          contextMenuItems.Add(
              new DynamicContextMenuItem<VoiceMailRecordViewModel>(AvailableContextAction.Delete,
                                                                  translation, menuItemAction,
                                                                  contextItem));

          return contextMenuItems;
      }

      /// <summary>
      /// Builds the menu for an automation point: one switching item that depends on its type,
      /// unless it is read-only, followed by a favorite toggle when favorites are enabled.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<AutomationViewModel>> CreateContextMenu(
          AutomationViewModel automationViewModel
      )
      {
          // Shared command for switching and favorite changes.
          var menuItemAction =
              new SmartRelayCommand<DynamicContextMenuItem<AutomationViewModel>>(
                  contextMenuItem =>
                  {
                      var automationHandler = sessionContainer_.GetAutomationHandler();

                      switch (contextMenuItem.ContextAction)
                      {
                          // All three actions switch the same way: the new value is the opposite
                          // of the current Value read at click time. Example: Value true, so
                          // SwitchAutomationItem is called with false.
                          case AvailableContextAction.TriggerDoorRelease:
                          case AvailableContextAction.TriggerLight:
                          case AvailableContextAction.ToggleValue:
                          {
                              var contextItem = contextMenuItem.Item;
                              // Skipped while a change is still in progress, so a second click
                              // cannot send a new value on top of the pending one.
                              if (contextItem == null ||
                                  contextItem.IsTransitioning)
                              {
                                  break;
                              }

                              var switchValue = !contextItem.Value;
                              automationHandler.SwitchAutomationItem(contextItem, switchValue);
                          }
                              break;
                          
                          // Sets the flag on the view model first, then tells the handler.
                          case AvailableContextAction.AddToFavorites:
                              contextMenuItem.Item.IsFavorite = true;
                              automationHandler.AddToFavorites(contextMenuItem.Item);
                              break;

                          case AvailableContextAction.RemoveFromFavorites:
                              contextMenuItem.Item.IsFavorite = false;
                              automationHandler.RemoveFromFavorites(contextMenuItem.Item);
                              break;
                      }
                  });

          var contextMenuItems = new List<DynamicContextMenuItem<AutomationViewModel>>();

          // A read-only point gets no switching item but can still be added to or removed from
          // favorites.
          if (automationViewModel.IsReadOnly == false)
          {
              // Toggle buttons and switches share the ToggleValue item; door release and door
              // light get their own labels and actions.
              switch (automationViewModel.AutomationType)
              {
                  case AutomationType.ToggleButton:
                  case AutomationType.ToggleSwitch:
                  {
                      var translation = Translator<UIStrings>.Translate("ToggleValue");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<AutomationViewModel>(AvailableContextAction.ToggleValue,
                                                                         translation, menuItemAction,
                                                                         automationViewModel));
                  }
                      break;

                  case AutomationType.DoorRelease:
                  {
                      var translation = Translator<UIStrings>.Translate("OpenDoor");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<AutomationViewModel>(
                              AvailableContextAction.TriggerDoorRelease, translation, menuItemAction,
                              automationViewModel));
                  }
                      break;

                  case AutomationType.DoorLight:
                  {
                      var translation = Translator<UIStrings>.Translate("SwitchDoorLight");
                      contextMenuItems.Add(
                          new DynamicContextMenuItem<AutomationViewModel>(AvailableContextAction.TriggerLight,
                                                                         translation, menuItemAction,
                                                                         automationViewModel));
                  }
                      break;

                  // Any other automation type throws, so a new type must be added here before
                  // read-write points of that type can show a menu.
                  default:
                      throw new ArgumentOutOfRangeException();
              }
          }

          // With favorites disabled, the menu holds at most the switching item.
          if (sharedData_.ApplicationSettings.EnableFavorites == false)
          {
              return contextMenuItems;
          }

          // Both labels are translated directly here instead of choosing a key first; the result
          // is the same single toggle item.
          var menuItemActionType = AvailableContextAction.AddToFavorites;
          var menuItemText = Translator<UIStrings>.Translate("AddToFavorites");

          if (automationViewModel.IsFavorite)
          {
              menuItemActionType = AvailableContextAction.RemoveFromFavorites;
              menuItemText = Translator<UIStrings>.Translate("RemoveFromFavorites");
          }
          
          contextMenuItems.Add(new DynamicContextMenuItem<AutomationViewModel>(
                              menuItemActionType,
                              menuItemText,
                              menuItemAction,
                              automationViewModel));

          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for a call rerouting: a Call item when a contact card is linked to it, and
      /// a favorite toggle when favorites are enabled and a stored value exists.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<CallReroutingViewModel>> CreateContextMenu(
          CallReroutingViewModel contextItem
      )
      {
          var menuItemAction =
              new SmartRelayCommand<DynamicContextMenuItem<CallReroutingViewModel>>(
                  contextMenuItem =>
                  {
                      // Used only by the favorite actions; the call action looks up the card
                      // itself.
                      var callReroutingViewModel = contextMenuItem.Item;

                      switch (contextMenuItem.ContextAction)
                      {
                          case AvailableContextAction.InitiateCall:
                          {
                              var callHandler   = sessionContainer_.GetCallHandler();
                              // The card is matched by RedirectionAddress against the Key of the
                              // rerouting this menu was built for; when none matches the click
                              // does nothing.
                              var vCardViewModel = sessionContainer_.GetVCardHandler()
                                                                    .VCards.FirstOrDefault(
                                                                         x => x.RedirectionAddress ==
                                                                             contextItem.Key);

                              if (vCardViewModel == null)
                              {
                                  break;
                              }

                              Logger.Debug("Initiating call to '{0}'", vCardViewModel.CallNumber);
                              callHandler.InitiateCall(vCardViewModel.CallNumber);
                          }
                              break;
                          
                          case AvailableContextAction.AddToFavorites:
                          {
                              var callReroutingHandler = sessionContainer_.GetCallReroutingHandler();

                              // The flag is set before the handler call and is left as set even
                              // when the handler reports failure; the failure is only logged.
                              callReroutingViewModel.IsFavorite = true;
                              
                              if (callReroutingHandler.AddToFavorites(callReroutingViewModel).IsFailure)
                              {
                                  Logger.Warn("Unable to add '{0}' to favorites", callReroutingViewModel.Key);
                              }
                          }
                              break;

                          case AvailableContextAction.RemoveFromFavorites:
                          {
                              var callReroutingHandler = sessionContainer_.GetCallReroutingHandler();
                              
                              // Same order as adding: the flag first, then the handler, with
                              // failure only logged.
                              callReroutingViewModel.IsFavorite = false;
                              
                              if (callReroutingHandler.RemoveFromFavorites(callReroutingViewModel).IsFailure)
                              {
                                  Logger.Warn("Unable to remove '{0}' to favorites", callReroutingViewModel.Key);
                              }
                          }
                              break;

                      }
                  });

          var contextMenuItems = new List<DynamicContextMenuItem<CallReroutingViewModel>>();

          var callHandler    = sessionContainer_.GetCallHandler();
          // Same lookup as in the command, used to decide whether to offer the Call item.
          var vCardViewModel = sessionContainer_.GetVCardHandler()
                                                    .VCards.FirstOrDefault(
                                                         x => x.RedirectionAddress == contextItem.Key);

          if (vCardViewModel != null && callHandler.CanCall(vCardViewModel.CallNumber))
          {
              var translation = Translator<UIStrings>.Translate("Call");
              contextMenuItems.Add(
                  new DynamicContextMenuItem<CallReroutingViewModel>(
                      AvailableContextAction.InitiateCall, translation, menuItemAction,
                      contextItem));
          }
          
          // A rerouting with a null or empty StoredValue gets no favorite item, even when
          // favorites are enabled.
          if (sharedData_.ApplicationSettings.EnableFavorites         &&
              string.IsNullOrEmpty(contextItem.StoredValue) == false)
          {
              var actionType = AvailableContextAction.AddToFavorites;
              var text = "AddToFavorites";

              if (contextItem.IsFavorite)
              {
                  actionType = AvailableContextAction.RemoveFromFavorites;
                  text = "RemoveFromFavorites";
              }

              var tranlation = Translator<UIStrings>.Translate(text);
              contextMenuItems.Add(new DynamicContextMenuItem<CallReroutingViewModel>(
                                       actionType,
                                       tranlation,
                                       menuItemAction,
                                       contextItem));
          }

          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for a door function: an enable or disable item unless it is busy or
      /// read-only, then a favorite toggle when favorites are enabled.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<DoorFunctionViewModel>> CreateContextMenu(
          DoorFunctionViewModel contextItem
      )
      {
          var menuItemAction =
              new SmartRelayCommand<DynamicContextMenuItem<DoorFunctionViewModel>>(
                  contextMenuItem =>
                  {
                      var doorFunctionHandler = sessionContainer_.GetDoorFunctionHandler();
                      var doorFunctionViewModel = contextMenuItem.Item;

                      switch (contextMenuItem.ContextAction)
                      {
                          // Enable and disable share one branch; the new value is always the
                          // opposite of the current Value read at click time, not the label that
                          // was shown.
                          case AvailableContextAction.EnableFunction:
                          case AvailableContextAction.DisableFunction:
                          {
                              var contextItem = contextMenuItem.Item;
                              // Skipped when the item is missing or still transitioning.
                              if (contextItem == null ||
                                  contextItem.IsTransitioning)
                              {
                                  break;
                              }

                              bool switchValue = !contextItem.Value;
                              doorFunctionHandler.SwitchDoorFunction(contextItem, switchValue);
                          }
                              break;

                          // The flag is changed on the view model before the handler is told.
                          case AvailableContextAction.AddToFavorites:
                              contextMenuItem.Item.IsFavorite = true;
                              doorFunctionHandler.AddToFavorites(doorFunctionViewModel);
                              break;

                          case AvailableContextAction.RemoveFromFavorites:
                              contextMenuItem.Item.IsFavorite = false;
                              doorFunctionHandler.RemoveFromFavorites(doorFunctionViewModel);
                              break;
                      }
                  });

          var contextMenuItems = new List<DynamicContextMenuItem<DoorFunctionViewModel>>();

          // The label follows the current value. Example: Value true gives DisableFunction with
          // the "DeactivateDoormatic" label.
          var menuItemActionType = AvailableContextAction.EnableFunction;

          var menuItemText = "ActivateDoormatic";

          if (contextItem.Value)
          {
              menuItemActionType = AvailableContextAction.DisableFunction;
              menuItemText = "DeactivateDoormatic";
          }

          // Hidden while a change is in progress or when the function is read-only; the favorite
          // item can still appear.
          if (contextItem.IsTransitioning == false &&
              contextItem.IsReadOnly      == false)
          {
              var translation = Translator<UIStrings>.Translate(menuItemText);
              contextMenuItems.Add(
                  new DynamicContextMenuItem<DoorFunctionViewModel>(menuItemActionType, translation,
                                                                   menuItemAction, contextItem));
          }

          // With favorites disabled the menu holds at most the switching item and may be empty.
          if (sharedData_.ApplicationSettings.EnableFavorites == false)
          {
              return contextMenuItems;
          }

          // The action and label variables are reused for the favorite toggle.
          menuItemActionType = AvailableContextAction.AddToFavorites;
          menuItemText = "AddToFavorites";

          if (contextItem.IsFavorite)
          {
              menuItemActionType = AvailableContextAction.RemoveFromFavorites;
              menuItemText = "RemoveFromFavorites";
          }

          {
              var translation = Translator<UIStrings>.Translate(menuItemText);
              contextMenuItems.Add(
                  new DynamicContextMenuItem<DoorFunctionViewModel>(menuItemActionType, translation,
                                                                   menuItemAction, contextItem));
          }

          return contextMenuItems;
      }


      /// <summary>
      /// Builds the menu for an away state, with the same layout as the door function menu but
      /// using the away handler and do-not-disturb labels.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<AwayViewModel>> CreateContextMenu(
          AwayViewModel contextItem
      )
      {
          var menuItemAction =
              new SmartRelayCommand<DynamicContextMenuItem<AwayViewModel>>(
                  contextMenuItem =>
                  {
                      // Used by the favorite actions; the switching branch reads the item again so
                      // it can check for null.
                      var awayViewModel = contextMenuItem.Item;
                      var awayHandler = sessionContainer_.GetAwayHandler();

                      switch (contextMenuItem.ContextAction)
                      {
                          // As for door functions, both actions switch to the opposite of the
                          // current Value at click time.
                          case AvailableContextAction.EnableFunction:
                          case AvailableContextAction.DisableFunction:
                          {
                              var contextItem = contextMenuItem.Item;
                              if (contextItem == null ||
                                  contextItem.IsTransitioning)
                              {
                                  break;
                              }

                              bool switchValue = !contextItem.Value;
                              awayHandler.SwitchAwayStatePoint(contextItem, switchValue);
                          }
                              break;

                          // The flag on the view model is set before the handler call.
                          case AvailableContextAction.AddToFavorites:
                              contextMenuItem.Item.IsFavorite = true;
                              awayHandler.AddToFavorites(awayViewModel);
                              break;

                          case AvailableContextAction.RemoveFromFavorites:
                              contextMenuItem.Item.IsFavorite = false;
                              awayHandler.RemoveFromFavorites(awayViewModel);
                              break;
                      }
                  });

          var contextMenuItems = new List<DynamicContextMenuItem<AwayViewModel>>();

          var menuItemActionType = AvailableContextAction.EnableFunction;

          var menuItemText = "EnableDoNotDisturb";

          // Value true means do-not-disturb is on, so the item offered is DisableFunction.
          if (contextItem.Value)
          {
              menuItemActionType = AvailableContextAction.DisableFunction;
              menuItemText = "DisableDoNotDisturb";
          }

          // No switching item while a change is in progress or for a read-only state.
          if (contextItem.IsTransitioning == false &&
              contextItem.IsReadOnly      == false)
          {
              var translation = Translator<UIStrings>.Translate(menuItemText);
              contextMenuItems.Add(
                  new DynamicContextMenuItem<AwayViewModel>(menuItemActionType, translation,
                                                                   menuItemAction, contextItem));
          }

          // With favorites disabled, only the switching item can remain.
          if (sharedData_.ApplicationSettings.EnableFavorites == false)
          {
              return contextMenuItems;
          }

          // Favorite toggle chosen by the current IsFavorite value.
          menuItemActionType = AvailableContextAction.AddToFavorites;
          menuItemText = "AddToFavorites";

          if (contextItem.IsFavorite)
          {
              menuItemActionType = AvailableContextAction.RemoveFromFavorites;
              menuItemText = "RemoveFromFavorites";
          }

          {
              var translation = Translator<UIStrings>.Translate(menuItemText);
              contextMenuItems.Add(
                  new DynamicContextMenuItem<AwayViewModel>(menuItemActionType, translation,
                                                                   menuItemAction, contextItem));
          }
          
          return contextMenuItems;
      }
      
      /// <summary>
      /// Builds the menu for an entry in the favorites list. The FavoriteType decides which item
      /// kinds are offered, and a Remove-from-favorites entry is included for each kind.
      /// </summary>
      public IReadOnlyCollection<DynamicContextMenuItem<IFavoriteViewModel>> CreateContextMenu(
          IFavoriteViewModel favoriteItem)
      {
          // One command serves every favorite kind; it dispatches first on FavoriteType and then
          // on the action.
          var menuItemAction =
              new SmartRelayCommand<DynamicContextMenuItem<IFavoriteViewModel>>(
                  contextMenuItem =>
                  {
                      var favoriteViewModel = contextMenuItem.Item;

                      // Each case requires both the FavoriteType and the matching view model
                      // class, and binds the cast item for use in that branch.
                      switch (favoriteViewModel.FavoriteType)
                      {
                          // Contact favorites support calling, door release, light, removal and
                          // the delegate actions; this menu never sets a delegate, so those last
                          // two do nothing here.
                          case FavoriteType.VCard when favoriteViewModel is VCardViewModel vCardViewModel:
                          {
                              var callHandler       = sessionContainer_.GetCallHandler();
                              var automationHandler = sessionContainer_.GetAutomationHandler();
                              var vCardHandler      = sessionContainer_.GetVCardHandler();

                              switch (contextMenuItem.ContextAction)
                              {
                                  case AvailableContextAction.InitiateCall:
                                      Logger.Debug("Initiating call to '{0}'", vCardViewModel.CallNumber);
                                      callHandler.InitiateCall(vCardViewModel.CallNumber);
                                      break;

                                  case AvailableContextAction.TriggerDoorRelease:
                                  {
                                      // Same opener fallback as in the contact menu: OpenerAddress
                                      // first, then AltOpenerAddress.
                                      var doorAddress = string.IsNullOrEmpty(vCardViewModel.OpenerAddress)
                                          ? vCardViewModel.AltOpenerAddress
                                          : vCardViewModel.OpenerAddress;

                                      if (string.IsNullOrEmpty(doorAddress) == false)
                                      {
                                          Logger.Debug("Triggering door release '{0}'", doorAddress);
                                          automationHandler.SwitchAutomationItem(
                                              new AutomationViewModel(doorAddress));
                                      }
                                      else
                                      {
                                          Logger.Warn("No door release address available for '{0}'",
                                                      vCardViewModel);
                                      }
                                  }
                                      break;

                                  case AvailableContextAction.TriggerLight:
                                  {
                                      if (string.IsNullOrEmpty(vCardViewModel.LightAddress) == false)
                                      {
                                          Logger.Debug("Triggering door release '{0}'",
                                                       vCardViewModel.LightAddress);
                                          automationHandler.SwitchAutomationItem(
                                              new AutomationViewModel(vCardViewModel.LightAddress));
                                      }
                                      else
                                      {
                                          Logger.Warn("No door light address available for '{0}'",
                                                      vCardViewModel);
                                      }
                                  }
                                      break;

                                  case AvailableContextAction.RemoveFromFavorites:
                                      vCardViewModel.IsFavorite = false;
                                      vCardHandler.RemoveFromFavorites(vCardViewModel);
                                      break;
                                  
                                  case AvailableContextAction.UpdateContact:
                                  case AvailableContextAction.DeleteContact:
                                  {
                                      contextMenuItem.SpecialActionDelegate?.Invoke(contextMenuItem.ContextAction,
                                                                                    contextMenuItem.Item);
                                  }
                                      break;
                              }
                          }
                              break;

                          // Away favorites can be removed or switched.
                          case FavoriteType.AwayState when favoriteViewModel is AwayViewModel awayViewModel:
                          {
                              var awayHandler       = sessionContainer_.GetAwayHandler();

                              switch (contextMenuItem.ContextAction)
                              {
                                  case AvailableContextAction.RemoveFromFavorites:
                                      contextMenuItem.Item.IsFavorite = false;
                                      awayHandler.RemoveFromFavorites(awayViewModel);
                                      break;

                                  case AvailableContextAction.EnableFunction:
                                  case AvailableContextAction.DisableFunction:
                                  {
                                      // No null check is needed because the type pattern only
                                      // matches a non-null item; a transitioning state is skipped.
                                      if (awayViewModel.IsTransitioning)
                                      {
                                          break;
                                      }

                                      var switchValue = !awayViewModel.Value;
                                      awayHandler.SwitchAwayStatePoint(awayViewModel, switchValue);
                                  }
                                      break;
                              }
                          }
                              break;

                          // Door function favorites can be removed or switched, with the same
                          // transitioning guard.
                          case FavoriteType.DoorFunction when favoriteViewModel is DoorFunctionViewModel doorFunctionViewModel:
                          {
                              var doorFunctionHandler = sessionContainer_.GetDoorFunctionHandler();

                              switch (contextMenuItem.ContextAction)
                              {
                                  case AvailableContextAction.RemoveFromFavorites:
                                      contextMenuItem.Item.IsFavorite = false;
                                      doorFunctionHandler.RemoveFromFavorites(doorFunctionViewModel);
                                      break;

                                  case AvailableContextAction.EnableFunction:
                                  case AvailableContextAction.DisableFunction:
                                  {
                                      if (doorFunctionViewModel.IsTransitioning)
                                      {
                                          break;
                                      }

                                      var switchValue = !doorFunctionViewModel.Value;
                                      doorFunctionHandler.SwitchDoorFunction(doorFunctionViewModel, 
                                                                             switchValue);
                                  }
                                      break;
                              }
                          }
                              break;

                          // Automation favorites can be removed or switched; all three switching
                          // actions send the opposite of the current Value.
                          case FavoriteType.Automation when favoriteViewModel is AutomationViewModel automationViewModel:
                          {
                              var automationHandler = sessionContainer_.GetAutomationHandler();

                              switch (contextMenuItem.ContextAction)
                              {
                                  case AvailableContextAction.RemoveFromFavorites:
                                      contextMenuItem.Item.IsFavorite = false;
                                      automationHandler.RemoveFromFavorites(automationViewModel);
                                      break;

                                  case AvailableContextAction.TriggerDoorRelease:
                                  case AvailableContextAction.TriggerLight:
                                  case AvailableContextAction.ToggleValue:
                                  {
                                      if (automationViewModel is null ||
                                          automationViewModel.IsTransitioning)
                                      {
                                          break;
                                      }

                                      var switchValue = !automationViewModel.Value;
                                      automationHandler.SwitchAutomationItem(automationViewModel, switchValue);
                                  }
                                      break;
                              }
                          }
                              break;

                          // Rerouting favorites can be called through the linked card or removed.
                          case FavoriteType.CallRerouting when
                              favoriteViewModel is CallReroutingViewModel callReroutingViewModel:
                          {
                              switch (contextMenuItem.ContextAction)
                              {
                                  case AvailableContextAction.InitiateCall:
                                  {
                                      var callHandler   = sessionContainer_.GetCallHandler();
                                      // The card is matched by RedirectionAddress against this
                                      // rerouting's Key; with no match the click does nothing.
                                      var vCardViewModel = sessionContainer_.GetVCardHandler()
                                                                            .VCards
                                                                            .FirstOrDefault(x => x.RedirectionAddress ==
                                                                                                 callReroutingViewModel.Key);

                                      if (vCardViewModel == null)
                                      {
                                          break;
                                      }

                                      Logger.Debug("Initiating call to '{0}'", vCardViewModel.CallNumber);
                                      callHandler.InitiateCall(vCardViewModel.CallNumber);
                                  }
                                      break;

                                  case AvailableContextAction.RemoveFromFavorites:
                                  {
                                      var callReroutingHandler = sessionContainer_.GetCallReroutingHandler();
                              
                                      // The flag is cleared before the handler call and stays
                                      // cleared if the handler reports failure.
                                      callReroutingViewModel.IsFavorite = false;
                              
                                      if (callReroutingHandler.RemoveFromFavorites(callReroutingViewModel).IsFailure)
                                      {
                                          Logger.Warn("Unable to remove '{0}' to favorites", callReroutingViewModel.Key);
                                      }
                                  }
                                      break;
                              }
                          }
                              break;

                          // Reached when the FavoriteType does not match the item's class, or for
                          // None; the click is then ignored.
                          case FavoriteType.None:
                          case FavoriteType.VCard:
                          case FavoriteType.AwayState:
                          case FavoriteType.DoorFunction:
                          case FavoriteType.Automation:
                          case FavoriteType.CallRerouting:
                              break;

                          // Any other FavoriteType value throws.
                          default:
                              throw new ArgumentOutOfRangeException();
                      }
                  });

          // Built in the same dispatch order as the command uses.
          var listResult = new List<DynamicContextMenuItem<IFavoriteViewModel>>();

          switch (favoriteItem.FavoriteType)
          {
              // Contact favorites: a call item when allowed, door and light items for residents,
              // then removal.
              case FavoriteType.VCard when favoriteItem is VCardViewModel vCardViewModel:
              {
                  var callHandler   = sessionContainer_.GetCallHandler();

                  // Same call rule as the contact menu, using entity type and number.
                  if (callHandler.CanCall(vCardViewModel.EntityType, vCardViewModel.CallNumber))
                  {
                      var tranlation = Translator<UIStrings>.Translate("Call");
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(
                              AvailableContextAction.InitiateCall, tranlation, menuItemAction,
                              vCardViewModel));
                  }
                  
                  // Door and light items only for Resident cards, with either opener address
                  // enough for the door item.
                  if (vCardViewModel.EntityType == VCardViewModelType.Resident)
                  {
                      if (string.IsNullOrEmpty(vCardViewModel.OpenerAddress) == false ||
                          string.IsNullOrEmpty(vCardViewModel.AltOpenerAddress) == false)
                      {
                          var tranlation = Translator<UIStrings>.Translate("OpenDoor");
                          listResult.Add(
                              new DynamicContextMenuItem<IFavoriteViewModel>(
                                  AvailableContextAction.TriggerDoorRelease, tranlation, menuItemAction,
                                  vCardViewModel));
                      }

                      if (string.IsNullOrEmpty(vCardViewModel.LightAddress) == false)
                      {
                          var tranlation = Translator<UIStrings>.Translate("SwitchDoorLight");
                          listResult.Add(
                              new DynamicContextMenuItem<IFavoriteViewModel>(AvailableContextAction.TriggerLight,
                                                                         tranlation, menuItemAction,
                                                                         vCardViewModel));
                      }
                  }
                  
                  {
                      // Removal is added whether or not favorites are enabled in the settings.
                      var tranlation = Translator<UIStrings>.Translate("RemoveFromFavorites");
                      listResult.Add(new DynamicContextMenuItem<IFavoriteViewModel>(
                                       AvailableContextAction.RemoveFromFavorites,
                                       tranlation,
                                       menuItemAction,
                                       vCardViewModel));
                  }
              }
                  break;

              // Away favorites: a switching item unless busy or read-only, then removal.
              case FavoriteType.AwayState when favoriteItem is AwayViewModel awayViewModel:
              {
                  var menuItemActionType = AvailableContextAction.EnableFunction;
                  var menuItemText = "EnableDoNotDisturb";

                  // Value true offers DisableFunction, matching the away-state menu.
                  if (awayViewModel.Value)
                  {
                      menuItemActionType = AvailableContextAction.DisableFunction;
                      menuItemText = "DisableDoNotDisturb";
                  }

                  if (awayViewModel.IsTransitioning == false &&
                      awayViewModel.IsReadOnly      == false)
                  {
                      var translation = Translator<UIStrings>.Translate(menuItemText);
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(menuItemActionType, translation,
                                                                        menuItemAction, awayViewModel));
                  }

                  {
                      // Removal is added regardless of the favorites setting.
                      var translation = Translator<UIStrings>.Translate("RemoveFromFavorites");
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(AvailableContextAction.RemoveFromFavorites,
                                                                        translation, menuItemAction,
                                                                        awayViewModel));
                  }
              }
                  break;

              // Door function favorites: a switching item unless busy or read-only, then removal.
              case FavoriteType.DoorFunction when favoriteItem is DoorFunctionViewModel doorFunctionViewModel:
              {
                  var menuItemActionType = AvailableContextAction.EnableFunction;
                  var menuItemText = "ActivateDoormatic";

                  if (doorFunctionViewModel.Value)
                  {
                      menuItemActionType = AvailableContextAction.DisableFunction;
                      menuItemText = "DeactivateDoormatic";
                  }

                  if (doorFunctionViewModel.IsTransitioning == false &&
                      doorFunctionViewModel.IsReadOnly      == false)
                  {
                      var translation = Translator<UIStrings>.Translate(menuItemText);
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(menuItemActionType, translation,
                                                                        menuItemAction, doorFunctionViewModel));
                  }

                  // This branch alone returns early when favorites are disabled, leaving at most
                  // the switching item.
                  if (sharedData_.ApplicationSettings.EnableFavorites == false)
                  {
                      return listResult;
                  }

                  if (sharedData_.ApplicationSettings.EnableFavorites)
                  {
                      var translation = Translator<UIStrings>.Translate("RemoveFromFavorites");
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(AvailableContextAction.RemoveFromFavorites,
                                                                        translation,
                                                                        menuItemAction,
                                                                        doorFunctionViewModel));
                  }
              }
                  break;

              // Automation favorites: a switching item by type unless read-only, then removal.
              case FavoriteType.Automation when favoriteItem is AutomationViewModel automationViewModel:
              {
                  if (automationViewModel.IsReadOnly == false)
                  {
                      switch (automationViewModel.AutomationType)
                      {
                          case AutomationType.ToggleButton:
                          case AutomationType.ToggleSwitch:
                          {
                              var translation = Translator<UIStrings>.Translate("ToggleValue");
                              listResult.Add(
                                  new DynamicContextMenuItem<IFavoriteViewModel>(AvailableContextAction.ToggleValue,
                                                                                translation, menuItemAction,
                                                                                automationViewModel));
                          }
                              break;

                          case AutomationType.DoorRelease:
                          {
                              var translation = Translator<UIStrings>.Translate("OpenDoor");
                              listResult.Add(
                                  new DynamicContextMenuItem<IFavoriteViewModel>(
                                      AvailableContextAction.TriggerDoorRelease, translation, menuItemAction,
                                      automationViewModel));
                          }
                              break;

                          case AutomationType.DoorLight:
                          {
                              var translation = Translator<UIStrings>.Translate("SwitchDoorLight");
                              listResult.Add(
                                  new DynamicContextMenuItem<IFavoriteViewModel>(AvailableContextAction.TriggerLight,
                                                                                translation, menuItemAction,
                                                                                automationViewModel));
                          }
                              break;

                          // As in the automation menu, an unknown type on a read-write point
                          // throws.
                          default:
                              throw new ArgumentOutOfRangeException();
                      }
                  }

                  {
                      // Removal is added whether or not the point is read-only.
                      var translation = Translator<UIStrings>.Translate("RemoveFromFavorites");
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(
                              AvailableContextAction.RemoveFromFavorites, translation, menuItemAction, automationViewModel));
                  }
              }
                  break;
              
              // Rerouting favorites: a Call item when a card is linked and callable, then removal.
              case FavoriteType.CallRerouting when
                  favoriteItem is CallReroutingViewModel callReroutingViewModel:
              {
                  var callHandler    = sessionContainer_.GetCallHandler();
                  var vCardViewModel = sessionContainer_.GetVCardHandler()
                                                        .VCards.FirstOrDefault(
                                                             x => x.RedirectionAddress == callReroutingViewModel.Key);

                  if (vCardViewModel != null && callHandler.CanCall(vCardViewModel.CallNumber))
                  {
                      var translation = Translator<UIStrings>.Translate("Call");
                      listResult.Add(
                          new DynamicContextMenuItem<IFavoriteViewModel>(
                              AvailableContextAction.InitiateCall, translation, menuItemAction,
                              callReroutingViewModel));
                  }
                  
                  {
                      var translation = Translator<UIStrings>.Translate("RemoveFromFavorites");
                      listResult.Add(new DynamicContextMenuItem<IFavoriteViewModel>(
                                       AvailableContextAction.RemoveFromFavorites,
                                       translation,
                                       menuItemAction,
                                       callReroutingViewModel));
                  }
              }
                  break;

              // A FavoriteType that does not match the item's class, or None, returns an empty
              // list.
              case FavoriteType.None:
              case FavoriteType.VCard:
              case FavoriteType.AwayState:
              case FavoriteType.DoorFunction:
              case FavoriteType.Automation:
              case FavoriteType.CallRerouting:
                  break;

              // Any other FavoriteType value throws.
              default:
                  throw new ArgumentOutOfRangeException();
          }

          return listResult;
      }

      #endregion IContextMenuFactory interface implementation

      /// <summary>
      /// Runs the call detail record menu's actions: call the record's number or delete the record.
      /// </summary>
      private void ExecuteCddContextAction(DynamicContextMenuItem<CallDetailRecordViewModel> contextMenuItem
      )
      {
          var callDetailRecord = contextMenuItem.Item;

          switch (contextMenuItem.ContextAction)
          {
              case AvailableContextAction.InitiateCall:
              {
                  var callHandler = sessionContainer_.GetCallHandler();

                  // Checked again at click time, so a number that can no longer be dialled is
                  // skipped silently.
                  if (callHandler.CanCall(callDetailRecord.CallNumber))
                  {
                      callHandler.InitiateCall(callDetailRecord.CallNumber);
                  }
              }
                  break;

              case AvailableContextAction.Delete:
              {
                  // The handler removes records in batches, so the single record is wrapped in a
                  // one-element read-only list.
                  var callDetailRecordHandler = sessionContainer_.GetCallDetailRecordHandler();
                  var itemCollection = new List<CallDetailRecordViewModel> { callDetailRecord };
                  var readonlyList = itemCollection.AsReadOnly();
                  callDetailRecordHandler.RemoveCallDetailRecords(ref readonlyList);
              }
                  break;
          }
      }

      /// <summary>
      /// Runs the voice mail record menu's actions, in the same way as ExecuteCddContextAction.
      /// </summary>
      private void ExecuteVmrContextAction(DynamicContextMenuItem<VoiceMailRecordViewModel> contextMenuItem
      )
      {
          var voiceMailRecord = contextMenuItem.Item;

          switch (contextMenuItem.ContextAction)
          {
              case AvailableContextAction.InitiateCall:
              {
                  var callHandler = sessionContainer_.GetCallHandler();

                  // Checked again at click time; a refused number means no call.
                  if (callHandler.CanCall(voiceMailRecord.CallNumber))
                  {
                      callHandler.InitiateCall(voiceMailRecord.CallNumber);
                  }
              }
                  break;

              case AvailableContextAction.Delete:
              {
                  // The single record is passed as a one-element read-only list to the batch
                  // removal method.
                  var voiceMailRecordHandler = sessionContainer_.GetVoiceMailRecordHandler();
                  var itemCollection = new List<VoiceMailRecordViewModel> { voiceMailRecord };
                  var readonlyList = itemCollection.AsReadOnly();
                  voiceMailRecordHandler.RemoveVoiceMailRecords(ref readonlyList);
              }
                  break;
          }
      }
  }
