using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.ClientShared.Views.TemplateSelectors;

/// <summary>
/// Picks the action template of a favourite by its FavoriteType. Automation favourites are split
/// further by AutomationType in GetFavoriteViewModel.
/// </summary>
public class FavoriteViewActionTemplateSelector : DataTemplateSelector
{
    #region Public Properties

    /// <summary>
    ///     Gets or sets the v car data template.
    /// </summary>
    /// <value>The v car data template.</value>
    public DataTemplate VCarDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the automation switch data template.
    /// </summary>
    /// <value>The automation switch data template.</value>
    public DataTemplate AutomationSwitchDataTemplate { get; set; }
    /// <summary>
    ///     Gets or sets the automation door light data template.
    /// </summary>
    /// <value>The automation door light data template.</value>
    public DataTemplate AutomationDoorLightDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the automation door release data template.
    /// </summary>
    /// <value>The automation door release data template.</value>
    public DataTemplate AutomationDoorReleaseDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the away data template.
    /// </summary>
    /// <value>The away data template.</value>
    public DataTemplate AwayDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the door function data template.
    /// </summary>
    /// <value>The door function data template.</value>
    public DataTemplate DoorFunctionDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the call rerouting data template.
    /// </summary>
    /// <value>The call rerouting data template.</value>
    public DataTemplate CallReroutingDataTemplate { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    ///     Selects the template.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="container">The container.</param>
    /// <returns>DataTemplate.</returns>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Items that are not favourites, and favourite types not listed below, fall back to the
        // base selector.
        if (item is not IFavoriteViewModel favoriteViewModel)
            return base.SelectTemplate(item, container);

        return favoriteViewModel.FavoriteType switch
        {
            FavoriteType.VehicleCar       => VCarDataTemplate,
            FavoriteType.Away             => AwayDataTemplate,
            FavoriteType.DoorFunction     => DoorFunctionDataTemplate,
            FavoriteType.Automation       => GetFavoriteViewModel(item),
            FavoriteType.CallReRouting    => CallReroutingDataTemplate,
            _ => base.SelectTemplate(item, container)
        };
    }

    /// <summary>
    /// Door light and door release automations get their own templates. Any other automation type
    /// gets the switch template.
    /// </summary>
    private DataTemplate GetFavoriteViewModel(object item)
    {
        // An automation favourite that is not an AutomationViewModel still gets the switch
        // template, not the base fallback.
        if (item is not AutomationViewModel automationViewModel)
            return AutomationSwitchDataTemplate;
        if(automationViewModel.AutomationType == AutomationType.DoorLight)
        {
            return AutomationDoorLightDataTemplate;
        }
        return automationViewModel.AutomationType == AutomationType.DoorRelease
            ? AutomationDoorReleaseDataTemplate
            : AutomationSwitchDataTemplate;
    }

    #endregion
}
