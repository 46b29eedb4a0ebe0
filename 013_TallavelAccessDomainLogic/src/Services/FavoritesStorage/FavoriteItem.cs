/*
 * LiteDB storage record for a favorite, holding one address string.
 */
using LiteDB;

namespace Tallavel.Access.DomainLogic.Services.FavoritesStorage
{
  internal sealed class FavoriteItem : LiteDbBaseStorageItem
  {
    public string Address { get; set; }
  }
}
