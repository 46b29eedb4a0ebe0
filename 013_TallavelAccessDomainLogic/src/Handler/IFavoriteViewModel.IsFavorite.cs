namespace Tallavel.Access.DomainLogic.Handler;

public partial interface IFavoriteViewModel
{
    /// <summary>
    /// Whether the item is on the favourites page; the favourites context menu clears it when
    /// removing the item (every favourite view model has it).
    /// </summary>
    bool IsFavorite { get; set; }
}
