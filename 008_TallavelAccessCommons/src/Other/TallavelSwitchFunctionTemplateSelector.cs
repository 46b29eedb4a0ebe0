/*
 * Chooses a switch template for a StatePointViewModel by its StatePointType. Door opener and door
 * light each have their own template, and every other type gets the default switch template.
 */
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.BusinessLogic.StatePointHandling;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Template selector for selecting the template for the value.
    /// </summary>
    public class TallavelSwitchFunctionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultSwitchTemplate { get; set; }

        public DataTemplate DoorLightTemplate { get; set; }

        public DataTemplate DoorOpenerTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var statePointViewModel = item as StatePointViewModel;

            if (statePointViewModel == null)
            {
                // Anything that is not a state point, including null, gets no template; the
                // favorites value selector instead defers to its base class.
                return null;
            }

            if (statePointViewModel.StatePointType.Equals(StatePointType.DoorOpener))
            {
                return this.DoorOpenerTemplate;
            }
            else
            if (statePointViewModel.StatePointType.Equals(StatePointType.DoorLight))
            {
                return this.DoorLightTemplate;
            }
            else
            {
                return this.DefaultSwitchTemplate;
            }
        }
    }
}
