/*
 * Declares favorites storage by string key: an Initialize call, a membership check returning
 * Result<bool>, and add and remove calls returning Result.
 */
namespace Tallavel.Access.DomainLogic.Services.FavoritesStorage;

using Miscellaneous;

public interface IFavoritesStorageService {

    void Initialize();

    Result<bool> CheckIsFavorite(string key);

    Result AddToFavorites(string key);

    Result RemoveFromFavorites(string key);
}
