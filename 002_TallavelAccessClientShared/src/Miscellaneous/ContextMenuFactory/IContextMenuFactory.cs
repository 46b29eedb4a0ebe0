/*
 * Builds context menu entries for each kind of view model, with one overload per type. Each
 * overload returns items typed to that view model, so a menu can only act on the kind of item it
 * was built for. The overloads differ in extra inputs: address-book mode and a callback for
 * contacts, snapshot or scan-list options for cameras, and an optional path function for image
 * memory.
 */
using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;

namespace Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory
{
  public interface IContextMenuFactory
  {
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<CallViewModel>> CreateContextMenu (CallViewModel calLViewModel);
    /// <summary>
    /// isAddressBook and specialActionDelegate are optional. The delegate takes an
    /// AvailableContextAction together with the contact it applies to.
    /// </summary>
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<VCardViewModel>> CreateContextMenu (VCardViewModel vCardViewModel, bool isAddressBook = false, Action<AvailableContextAction, VCardViewModel> specialActionDelegate = null);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<CameraViewModel>> CreateContextMenu(CameraViewModel cameraViewModel, bool isSnapshotPossible);
    /// <summary>
    /// This camera overload is chosen by its five parameters. It returns IEnumerable rather than
    /// IReadOnlyCollection, so callers get no Count without enumerating. It also receives a source
    /// collection and a callback.
    /// </summary>
    System.Collections.Generic.IEnumerable<DynamicContextMenuItem<CameraViewModel>> CreateContextMenu(CameraViewModel cameraViewModel, bool isScanListContextMenu, bool isCustomSortEnabled, ObservableCollection<CameraViewModel> sourceCollection, Action updateCallback);
    /// <summary>
    /// The optional delegate maps an image memory item to a string.
    /// </summary>
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<ImageMemoryViewModel>> CreateContextMenu (ImageMemoryViewModel contextItem, Func<ImageMemoryViewModel, String> getSavePathDelegate = null);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<CallReroutingViewModel>> CreateContextMenu (CallReroutingViewModel contextItem);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<VoiceMailRecordViewModel>> CreateContextMenu (VoiceMailRecordViewModel contextItem);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<CallDetailRecordViewModel>> CreateContextMenu (CallDetailRecordViewModel contextItem);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<AutomationViewModel>> CreateContextMenu (AutomationViewModel automationViewModel);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<DoorFunctionViewModel>> CreateContextMenu (DoorFunctionViewModel contextItem);
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<AwayViewModel>> CreateContextMenu (AwayViewModel contextItem);
    /// <summary>
    /// C# overload resolution prefers an exact type over an interface, so a view model that has its
    /// own overload uses that overload even if it also implements IFavoriteViewModel.
    /// </summary>
    System.Collections.Generic.IReadOnlyCollection<DynamicContextMenuItem<IFavoriteViewModel>> CreateContextMenu (IFavoriteViewModel contextItem);
  }
}
