/*
 * Code-behind for a camera general settings page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class ClientCameraGeneralSettingsWorkItemPageView : UserControl
    {
        public ClientCameraGeneralSettingsWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
