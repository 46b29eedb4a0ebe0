/*
 * Names the two video settings list entries: Observation and Scan.
 */
namespace Tallavel.Access.Concierge.ViewModels.Settings
{
    public enum VideoSettingsListItem
    {
        Observation,
        Scan
    }
}
