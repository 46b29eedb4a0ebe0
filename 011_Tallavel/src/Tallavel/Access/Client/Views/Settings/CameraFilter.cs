namespace Tallavel.Access.Client.Views.Settings
{
    /// <summary>
    /// Inserting before Observable shifts the implicit numbers of the later values.
    /// </summary>
    internal enum CameraFilter
    {
        All, // must be first
        Observable,
        Favorites
    }
}
