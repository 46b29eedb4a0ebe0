namespace Tallavel.Access.ClientShared.ViewModels.Communication
{
  public enum CommunicationWorkPageItem
  {
    Contacts,
    Favorites,
  }

  /// <summary>
  /// Kind of entry a favorite view model stands for.
  /// </summary>
  public enum FavoriteViewModelType
  {
    Contact,
    Doormatic,
    DoorLight,
    DoorOpener,
    Automation,
  }
}
