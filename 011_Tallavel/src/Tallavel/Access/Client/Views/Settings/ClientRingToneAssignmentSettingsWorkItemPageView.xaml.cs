/*
 * Code-behind for the ring tone assignment settings page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class ClientRingToneAssignmentSettingsWorkItemPageView : UserControl
    {
        public ClientRingToneAssignmentSettingsWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
