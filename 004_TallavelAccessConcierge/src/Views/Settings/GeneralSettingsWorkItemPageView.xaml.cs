/*
 * A WPF user control with no custom logic in code-behind.
 */
namespace Tallavel.Access.Concierge.Views.Settings {
    
    
    /// <summary>
    /// GeneralSettingsWorkItemPageView
    /// </summary>
    public partial class GeneralSettingsWorkItemPageView : System.Windows.Controls.UserControl {
        
        public GeneralSettingsWorkItemPageView() {
            // Parses the XAML and creates the control's child elements.
            InitializeComponent();
        }
    }
}
