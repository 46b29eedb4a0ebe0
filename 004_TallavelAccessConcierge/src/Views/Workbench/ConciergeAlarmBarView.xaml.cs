/*
 * Code-behind for the alarm bar's XAML; the constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.Workbench
{
    /// <summary>
    /// Interaction logic for ConciergeAlarmBarView.xaml
    /// </summary>
    public partial class ConciergeAlarmBarView : UserControl
    {
        public ConciergeAlarmBarView()
        {
            InitializeComponent();
        }
    }
}
