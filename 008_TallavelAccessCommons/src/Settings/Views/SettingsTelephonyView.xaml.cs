using System.Windows.Controls;

namespace Tallavel.Access.Commons.Settings.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.SettingsTelephonyViewModel"/>; it saves its settings when the page is left.
    /// </summary>
    public partial class SettingsTelephonyView : UserControl
    {
        public SettingsTelephonyView()
        {
            this.InitializeComponent();
        }
    }
}
