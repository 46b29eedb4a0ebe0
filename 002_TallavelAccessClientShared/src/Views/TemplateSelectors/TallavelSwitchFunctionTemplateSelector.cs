using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;

namespace Tallavel.Access.ClientShared.Views.TemplateSelectors;

/// <summary>
///     Class TallavelSwitchFunctionTemplateSelector.
/// </summary>
public class TallavelSwitchFunctionTemplateSelector : DataTemplateSelector
{
    #region Public Properties

    /// <summary>
    ///     Gets or sets the default switch data template.
    /// </summary>
    /// <value>The default switch data template.</value>
    public DataTemplate DefaultSwitchTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the door light data template.
    /// </summary>
    /// <value>The door light data template.</value>
    public DataTemplate DoorLightTemplate { get; set; }

    /// <summary>
    ///     Gets or sets the door opener data template.
    /// </summary>
    /// <value>The door opener data template.</value>
    public DataTemplate DoorOpenerTemplate { get; set; }

    /// <summary>
    ///     Selects the template.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="container">The container.</param>
    /// <returns>DataTemplate.</returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // A null item goes to the base selector, and any non-automation item gets null directly.
        // In both cases no template is chosen here.
        if (item is null)
        {
            return base.SelectTemplate(item, container);
        }

        if (item is not AutomationViewModel model)
            return null;

        // Door release maps to the opener template and door light to the light template. Every
        // other automation type gets the default switch template.
        if (model.AutomationType.Equals(AutomationType.DoorRelease))
            return DoorOpenerTemplate;

        return model.AutomationType.Equals(AutomationType.DoorLight) ? DoorLightTemplate : DefaultSwitchTemplate;
    }
    #endregion
}
