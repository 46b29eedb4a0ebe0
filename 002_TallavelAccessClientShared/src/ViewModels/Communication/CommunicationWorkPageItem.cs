namespace Tallavel.Access.ClientShared.ViewModels.Communication
{
  public enum CommunicationWorkPageItem
  {
    Contacts,
    Favorites,
    /// <summary>
    /// Other names of the two pages: the base page builds the contact list, the desk client
    /// opens it as its journal overview.
    /// </summary>
    ContactList = Contacts,
    JournalOverview = Contacts,
    FavoritesPageWorkItem = Favorites,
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
