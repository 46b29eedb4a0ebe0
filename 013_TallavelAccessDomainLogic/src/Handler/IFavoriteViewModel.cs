namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// An item that can be shown on the favourites page; Key is the address it is stored under.
/// </summary>
public partial interface IFavoriteViewModel
{
    FavoriteType FavoriteType { get; }

    string Key { get; }
}
