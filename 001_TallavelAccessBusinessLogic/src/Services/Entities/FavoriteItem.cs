using LiteDB;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{

    /// <summary>
    /// Represents a favorite item in the database.
    /// </summary>
    internal class FavoriteItem
    {
        /// <summary>
        /// Gets or sets the id of this favorite item.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the owner of this favorite item.
        /// </summary>
        public string Owner { get; set; } = string.Empty;

        /// <summary>
        /// The id in the database.
        /// </summary>
        [BsonId]
        public string DbId => this.Owner + "_" + this.Id;

        /// <summary>
        /// The type of favorite item.
        /// </summary>
        public FavoriteHandling.FavoriteItemType ItemType { get; set; }

        /// <summary>
        /// The index to sort this value (-1 means not predefined).
        /// </summary>
        public int SortIndex { get; set; } = -1;

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
            => $"[{this.Id}/{this.Owner}/{this.ItemType}/{this.SortIndex}]";
    }
}
