/*
 * Code-behind for the service panel's XAML; the constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.Workbench
{
    /// <summary>
    /// Interaction logic for ConciergeServicePanelView.xaml
    /// </summary>
    public partial class ConciergeServicePanelView : UserControl
    {
        public ConciergeServicePanelView()
        {
            InitializeComponent();
        }
    }
}
