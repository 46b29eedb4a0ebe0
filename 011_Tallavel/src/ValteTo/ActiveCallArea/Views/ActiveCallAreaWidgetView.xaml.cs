using System.Windows;

using ValteTo.ActiveCallArea.ViewModels;

namespace ValteTo.ActiveCallArea.Views
{
    /// <summary>
    /// Interaktionslogik für ActiveCallAreaWidgetView.xaml
    /// </summary>
    public partial class ActiveCallAreaWidgetView
    {
        /// <summary>
        /// Builds the tree from the markup, which declares only one named border.
        /// </summary>
        public ActiveCallAreaWidgetView()
        {
            InitializeComponent();
        }
    }
}
