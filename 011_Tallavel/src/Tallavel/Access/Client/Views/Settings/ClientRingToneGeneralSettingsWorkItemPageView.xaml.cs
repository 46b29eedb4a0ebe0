/*
 * Code-behind for the general ring tone settings page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class ClientRingToneGeneralSettingsWorkItemPageView : UserControl
    {
        public ClientRingToneGeneralSettingsWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
