/*
 * Declares a WPF user control whose content is defined in its XAML.
 */
namespace Tallavel.Access.Concierge.Views.Settings {
    
    
    /// <summary>
    /// CommunicationSettingsWorkItemPageView
    /// </summary>
    public partial class CommunicationSettingsWorkItemPageView : System.Windows.Controls.UserControl {
        
        public CommunicationSettingsWorkItemPageView() {
            // Must run first so that named XAML elements exist.
            InitializeComponent();
        }
    }
}
