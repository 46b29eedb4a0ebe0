using System.Windows.Controls;

namespace Tallavel.Access.Commons.Settings.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.SettingsVideoViewModel"/>; it saves its settings when the page is left.
    /// </summary>
    public partial class SettingsVideoView : UserControl
    {
        public SettingsVideoView()
        {
            this.InitializeComponent();
        }
    }
}
