/*
 * A WPF user control with no code-behind logic.
 */
namespace Tallavel.Access.Concierge.Views.MainPages {
    
    
    /// <summary>
    /// ConciergeConnectionLossView
    /// </summary>
    public partial class ConciergeConnectionLossView : System.Windows.Controls.UserControl {
        
        public ConciergeConnectionLossView() {
            // Loads the XAML markup that defines this view.
            InitializeComponent();
        }
    }
}
