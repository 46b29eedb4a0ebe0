using LiteDB;

namespace Tallavel.Access.BusinessLogic.Services.Entities
{
    /// <summary>
    /// Represents a <see cref="VideoHandling.SubscribedCameraInfo"/>, suitable for use in a database.
    /// </summary>
    internal class RepositoryCameraInfo
    {

        /// <summary>
        /// Gets or sets the id of this camera.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the owner of the camera.
        /// </summary>
        public string Owner { get; set; } = string.Empty;

        /// <summary>
        /// Determines whether the camera was found in the last scan. False if it is an outdated camera.
        /// </summary>
        public bool IsScanned { get; set; } = true;

        /// <summary>
        /// The id in the database.
        /// </summary>
        [BsonId]
        public string DbId => this.Owner + "_" + this.Id;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite.
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Gets or sets the index of the sort.
        /// </summary>
        public int SortIndex { get; set; } = int.MaxValue;

        /// <summary>
        /// Gets or sets the index of the scan.
        /// </summary>
        public int ScanIndex { get; set; } = int.MaxValue;
    }
}
