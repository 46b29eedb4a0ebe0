/*
 * Code-behind for the ring tone settings page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class ClientRingToneSettingsWorkItemPageView : UserControl
    {
        public ClientRingToneSettingsWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
