/*
 * Favorites are keyed by string; AddFavorite also takes the item type, while the remove and lookup
 * methods take only the key.
 */
namespace Tallavel.Access.BusinessLogic.FavoriteHandling
{
    public interface IFavoriteHandler
    {
        void Init();

        void Reset();

        void AddFavorite(string key, FavoriteItemType type);

        void RemoveFavorite(string key);

        bool IsFavorite(string key);
    }
}
