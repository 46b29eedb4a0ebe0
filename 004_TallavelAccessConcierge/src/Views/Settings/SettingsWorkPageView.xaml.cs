/*
 * A WPF user control that does nothing beyond loading its markup.
 */
namespace Tallavel.Access.Concierge.Views.Settings {
    
    
    /// <summary>
    /// SettingsWorkPageView
    /// </summary>
    public partial class SettingsWorkPageView : System.Windows.Controls.UserControl {
        
        public SettingsWorkPageView() {
            // Loads the layout declared in XAML.
            InitializeComponent();
        }
    }
}
