/*
 * Two WPF template selectors for favorite entries: one picks the icon template and one the value
 * template, both by the runtime type of the bound view model. Templates are assigned as
 * properties, and an unset one yields null. Items of any other type fall back to the base
 * DataTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Template selector for selecting the template for the icon.
    /// </summary>
    public class TallavelFavoriteItemIconTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContactTemplate { get; set; }

        public DataTemplate DoormaticTemplate { get; set; }

        public DataTemplate StatePointTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ContactViewModel)
            {
                return this.ContactTemplate;
            }

            if (item is StatePointViewModel)
            {
                return this.StatePointTemplate;
            }

            if (item is DoormaticViewModel)
            {
                return this.DoormaticTemplate;
            }

            // Fallback for every other type, including a null item, and the base selector returns
            // null here.
            return base.SelectTemplate(item, container);
        }
    }

    /// <summary>
    /// Template selector for selecting the template for the value.
    /// </summary>
    public class TallavelFavoriteValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContactStatusTemplate { get; set; }

        public DataTemplate SwitchDoorLightTemplate { get; set; }

        public DataTemplate SwitchDoorOpenerTemplate { get; set; }

        public DataTemplate SwitchValueSliderTemplate { get; set; }

        public DataTemplate DoormaticSliderTemplate { get; set; }

        public DataTemplate DoNotDisturbSliderTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Unlike the icon selector, this one also maps DoNotDisturbViewModel, which is checked
            // last, after state points.
            if (item is ContactViewModel)
            {
                return this.ContactStatusTemplate;
            }

            if (item is DoormaticViewModel)
            {
                return this.DoormaticSliderTemplate;
            }

            // State points are split by kind: door opener and door light get their own switch
            // templates, and every other StatePointType value shares the slider template.
            var statePointViewModel = item as StatePointViewModel;

            if (statePointViewModel != null)
            {
                if (statePointViewModel.StatePointType == StatePointType.DoorOpener)
                {
                    return this.SwitchDoorOpenerTemplate;
                }
                else
                if (statePointViewModel.StatePointType == StatePointType.DoorLight)
                {
                    return this.SwitchDoorLightTemplate;
                }
                else
                {
                    return this.SwitchValueSliderTemplate;
                }
            }

            if (item is DoNotDisturbViewModel)
            {
                return this.DoNotDisturbSliderTemplate;
            }
            else
            {
                // Any other item, including null, gets the base selector's result, which is null.
                return base.SelectTemplate(item, container);
            }
        }
    }
}
