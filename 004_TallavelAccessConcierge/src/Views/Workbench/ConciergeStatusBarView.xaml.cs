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

        /// <summary>
        /// The entries act as commands (away, redirection, log off, help, about): the selection is cleared once
        /// the list closes, so the same entry can be chosen again.
        /// </summary>
        private void ComboBox_OnDropDownClosed(object sender, System.EventArgs e)
        {
            ((ComboBox)sender).SelectedItem = null;
        }
    }
}
