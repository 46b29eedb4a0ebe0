using System.Windows;

using Tallavel.Access.Commons.ActiveCallArea.ViewModels;

using ValteTo.ActiveCallArea.ViewModels;

namespace ValteTo.ActiveCallArea.Views
{
    /// <summary>
    /// Interaktionslogik für ActiveCallAreaWidgetView.xaml
    /// </summary>
    public partial class ActiveCallAreaWidgetView
    {
        /// <summary>
        /// Builds the tree from the markup. The call area is shared by the content page and the widget: the view
        /// shown hands the area its video control while it is loaded.
        /// </summary>
        public ActiveCallAreaWidgetView()
        {
            InitializeComponent();
        }

        private void ActiveCallAreaWidgetView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ActiveCallAreaViewModel area)
            {
                area.ImageControl = this.AreaVideoControl;
            }
        }

        /// <summary>
        /// Takes the control back only if no other view has handed in its own meanwhile.
        /// </summary>
        private void ActiveCallAreaWidgetView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ActiveCallAreaViewModel area && area.ImageControl == this.AreaVideoControl)
            {
                area.ImageControl = null;
            }
        }

        /// <summary>
        /// The menu is built for the call the panel shows (its Tag).
        /// </summary>
        private void CallPanel_OnContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            (this.DataContext as ActiveCallAreaViewModel)?.ContextActionsOpeningCommand.Execute(((FrameworkElement)sender).Tag);
        }
    }
}
