/*
 * Contract for stored state point favorites: create or delete one, list them all, or check whether
 * a key is stored.
 */
using Tallavel.Access.BusinessLogic.Services.Entities;

namespace Tallavel.Access.BusinessLogic.Services
{
    internal interface IFavoriteRepositoryService
    {
        void CreateStatePointFavorite(FavoriteItem favoriteItem);

        void DeleteStatePointFavorite(FavoriteItem statePointFavorite);

        FavoriteItem[] RetrieveFavoriteItems();

        bool CheckFavorite(string key);
    }
}
