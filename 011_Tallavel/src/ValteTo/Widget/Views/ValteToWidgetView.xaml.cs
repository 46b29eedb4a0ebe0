/*
 * Code-behind for the widget view; the constructor builds the element tree from its markup and
 * does nothing else.
 */
using System.Windows;

using Tallavel.Access.Utilities;

using ValteTo.Other;
using ValteTo.Widget.ViewModels;

namespace ValteTo.Widget.Views
{
    /// <summary>
    /// Interaktionslogik für ValteToWidgetView.xaml
    /// </summary>
    public partial class ValteToWidgetView
    {
        public ValteToWidgetView()
        {
            this.InitializeComponent();
        }
    }
}
