/*
 * Code-behind for the general settings page that only loads its XAML.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Settings
{
    public partial class GeneralSettingsWorkItemPageView : UserControl
    {
        public GeneralSettingsWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
