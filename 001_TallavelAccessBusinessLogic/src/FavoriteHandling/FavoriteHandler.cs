/*
 * Keeps an in-memory dictionary of favorite items, alongside a favorites repository, keyed by the
 * master account as a prefix. Init reloads the dictionary from the repository, while AddFavorite
 * and RemoveFavorite change both stores after checking the dictionary. IsFavorite asks the
 * repository with the raw key and does not use the dictionary.
 */
using System.Collections.Concurrent;

using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.FavoriteHandling
{
  internal class FavoriteHandler : IFavoriteHandler
  {
    #region Constructors

    public FavoriteHandler(
      AppCommons appCommons,
      IFavoriteRepositoryService favoriteRepository)
    {
      logger.Debug("Creating IFavoriteHandler instance.");

      this.appCommons = appCommons;
      this.favoriteRepository = favoriteRepository;
    }

    #endregion
    #region Fields

    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    private readonly AppCommons appCommons;
    private readonly IFavoriteRepositoryService favoriteRepository;

    /// <summary>
    /// Keys carry the master-account prefix from GenerateDictionaryKey; values are the items as
    /// stored in the repository.
    /// </summary>
    private readonly ConcurrentDictionary<string, FavoriteItem> favoriteStatePoints = new ConcurrentDictionary<string, FavoriteItem>();

    #endregion

    #region Interface Implementations

    /// <inheritdoc />
    public void Init()
    {
      // Clearing first keeps a repeated Init from holding entries no longer in the repository.
      this.favoriteStatePoints.Clear();

      foreach (var favoriteItem in this.favoriteRepository.RetrieveFavoriteItems())
      {
        var key = this.GenerateDictionaryKey(favoriteItem.Id);
        this.favoriteStatePoints.TryAdd(key, favoriteItem);
      }
    }

    /// <inheritdoc />
    public void Reset()
    {
      this.favoriteStatePoints.Clear();
    }

    /// <inheritdoc />
    public void AddFavorite(string key, FavoriteItemType type)
    {
      var itemKey = this.GenerateDictionaryKey(key);

      // A duplicate is only logged, and the repository is not written again.
      if (this.favoriteStatePoints.ContainsKey(itemKey))
      {
        logger.Warn("Dictionary already contains a favorite with the same key '{0}', but is should be unique.", itemKey);
        return;
      }

      // The stored item keeps the unprefixed key as its Id and the application's EntityId as its
      // owner.
      var favoriteStatePoint = new FavoriteItem { Id = key, ItemType = type, Owner = this.appCommons.EntityId };

      logger.Debug("Adding '{0}' to the favorites database.", itemKey);
      // The repository is written before the dictionary, so a throwing repository leaves the
      // dictionary unchanged.
      this.favoriteRepository.CreateStatePointFavorite(favoriteStatePoint);
      this.favoriteStatePoints.TryAdd(itemKey, favoriteStatePoint);
    }

    /// <inheritdoc />
    public void RemoveFavorite(string key)
    {
      var itemKey = this.GenerateDictionaryKey(key);

      // A key that is not in the dictionary is only logged, and the repository is not touched.
      if (!this.favoriteStatePoints.ContainsKey(itemKey))
      {
        logger.Warn("Dictionary alreads contains a favorite with the same key '{0}', but is should be unique.", itemKey);
        return;
      }

      logger.Debug("Removing '{0}' from the favorites database.", itemKey);
      // The item removed from the dictionary is the one passed to the repository for deletion.
      this.favoriteStatePoints.TryRemove(itemKey, out var dto);
      this.favoriteRepository.DeleteStatePointFavorite(dto);
    }

    /// <inheritdoc />
    public bool IsFavorite(string key)
    {
      return this.favoriteRepository.CheckFavorite(key);
    }

    #endregion

    #region Methods

    private string GenerateDictionaryKey(string valueKey)
    {
      // Example: master account "m1" and key "3_door/7" give "m1_3_door/7".
      return $"{this.appCommons.MasterAccount}_{valueKey}";
    }

    #endregion
  }
}
