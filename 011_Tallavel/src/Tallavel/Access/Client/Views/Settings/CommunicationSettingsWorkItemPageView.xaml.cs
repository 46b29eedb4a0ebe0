/*
 * Code-behind for the communication settings page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class CommunicationSettingsWorkItemPageView : UserControl
    {
        public CommunicationSettingsWorkItemPageView() : base()
        {
            InitializeComponent();
        }
    }
}
