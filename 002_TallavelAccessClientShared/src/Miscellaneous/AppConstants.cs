namespace Tallavel.Access.ClientShared.Miscellaneous
{
  /// <summary>
  /// Contains  all constant names and values shared between certain classes. This has to be done if the names are used for e.g. XAML bindings and the C# Namespaces cannot be used.
  /// </summary>
  public static class AppConstants
  {
    /// <summary>
    /// Being const, the value is compiled into referencing assemblies, which must be rebuilt after
    /// a change.
    /// </summary>
    public const int    ImageMemoryTime          = 3500;

  }
}
