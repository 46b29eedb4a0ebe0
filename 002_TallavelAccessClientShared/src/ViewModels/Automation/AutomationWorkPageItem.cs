/*
 * One enum with a single value for the automation work page item.
 */
namespace Tallavel.Access.ClientShared.ViewModels.Automation
{
  public enum AutomationWorkPageItem
  {
    AutomationItems,
  }
}
