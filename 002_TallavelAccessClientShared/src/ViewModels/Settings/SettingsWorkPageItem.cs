/*
 * Two enums: settings work page items and the two available theme skins.
 */
namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
  public enum SettingsWorkPageItem
  {
    General,
    Camera,
    RingTone,
    Communication,
  }

  public enum AvailableTheme
  {
    DarkSkin,
    BrightSkin,
  }
}
