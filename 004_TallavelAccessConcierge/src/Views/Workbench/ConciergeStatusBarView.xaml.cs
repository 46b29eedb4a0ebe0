using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.Workbench
{
    /// <summary>
    /// Interaction logic for ConciergeStatusBarView.xaml
    /// </summary>
    public partial class ConciergeStatusBarView : UserControl
    {
        public ConciergeStatusBarView()
        {
            InitializeComponent();
        }
    }
}
