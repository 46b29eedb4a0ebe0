/*
 * Actions a context menu entry can trigger. Values are numbered consecutively from None = 0, so
 * inserting a member renumbers every member after it.
 */
namespace Tallavel.Access.ClientShared.Miscellaneous
{
  public enum AvailableContextAction
  {
    None = 0,

    InitiateCall = 1,
    DeleteRecord,
    AddToFavorites,
    RemoveFromFavorites,
    EnableFunction,
    DisableFunction,
    TriggerDoorRelease,
    TriggerLight,
    UpdateContact,
    DeleteContact,
    AcceptCall,
    RejectCall,
    HoldCall,
    EndCall,
    ActivateCall,
    TriggerImageMemory,
    SaveAs,
    Delete,
    ToggleValue,
    MoveToTop,
    MoveOneUp,
    MoveOneDown,
    MoveToBottom,
    AddToScan,
    RemoveFromScan,
  }
}
