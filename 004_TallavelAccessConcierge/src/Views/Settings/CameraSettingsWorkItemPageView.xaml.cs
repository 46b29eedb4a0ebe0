/*
 * A WPF user control whose only code is the constructor below.
 */
namespace Tallavel.Access.Concierge.Views.Settings {
    
    
    /// <summary>
    /// CameraSettingsWorkItemPageView
    /// </summary>
    public partial class CameraSettingsWorkItemPageView : System.Windows.Controls.UserControl {
        
        public CameraSettingsWorkItemPageView() {
            // Builds the control's visual tree from its XAML.
            InitializeComponent();
        }
    }
}
