/*
 * Markup extension that returns, as an int, the position of a named RowDefinition or
 * ColumnDefinition within its parent Grid, so XAML can set Grid.Row or Grid.Column by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// This extension can be used to access the index of a RowDefinition or a ColumnDefinition.
    /// </summary>
    [ MarkupExtensionReturnType(typeof(int)) ]
    public class GridDefinitionExtension : MarkupExtension
    {
        public GridDefinitionExtension(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Resolves the name through the XAML name scope; any result that is not a row or
            // column definition throws.
            object result = new Reference(Name).ProvideValue(serviceProvider);
            if (!(result is DefinitionBase))
            {
                throw new Exception("Found object is neither a RowDefinition nor a ColumnDefinition");
            }
            // If the definition's parent is not a Grid, grid is null and the next lookup throws.
            Grid grid = (result as FrameworkContentElement).Parent as Grid;
            RowDefinition row = result as RowDefinition;
            if (row != null)
            {
                // Example: the third RowDefinition of its Grid yields 2.
                return grid.RowDefinitions.IndexOf(row);
            }
            return grid.ColumnDefinitions.IndexOf(result as ColumnDefinition);
        }
    }
}
