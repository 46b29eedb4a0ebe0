/*
 * A WPF user control that only initializes its XAML content.
 */
namespace Tallavel.Access.Concierge.Views.Settings {
    
    
    /// <summary>
    /// RingToneSettingsWorkItemPageView
    /// </summary>
    public partial class RingToneSettingsWorkItemPageView : System.Windows.Controls.UserControl {
        
        public RingToneSettingsWorkItemPageView() {
            // Without this call the control stays empty.
            InitializeComponent();
        }
    }
}
