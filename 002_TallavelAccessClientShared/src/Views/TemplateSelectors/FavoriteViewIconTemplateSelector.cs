using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.DomainLogic.Handler;

// ReSharper disable once CheckNamespace
namespace Tallavel.Access.ClientShared.Views.TemplateSelectors;

/// <summary>
/// Icon counterpart of FavoriteViewActionTemplateSelector. It uses the same FavoriteType mapping,
/// but all automation favourites share one icon template whatever their AutomationType.
/// </summary>
public class FavoriteViewIconTemplateSelector : DataTemplateSelector
{
    #region Public Properties

    /// <summary>
    ///     Gets or sets the v car data template.
    /// </summary>
    /// <value>The v car data template.</value>
    public DataTemplate VCarDataTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the automation data template.
    /// </summary>
    /// <value>The automation data template.</value>
    public DataTemplate AutomationDataTemplate { get; set; }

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
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Non-favourite items and unlisted favourite types fall back to the base selector. The
        // base DataTemplateSelector returns null.
        if (item is not IFavoriteViewModel favoriteViewModel)
            return base.SelectTemplate(item, container);

        return favoriteViewModel.FavoriteType switch
        {
            FavoriteType.VehicleCar       => VCarDataTemplate,
            FavoriteType.Away             => AwayDataTemplate,
            FavoriteType.DoorFunction     => DoorFunctionDataTemplate,
            FavoriteType.Automation       => AutomationDataTemplate,
            FavoriteType.CallReRouting    => CallReroutingDataTemplate,
            _ => base.SelectTemplate(item, container)
        };
    }
    #endregion
}
