using System.Windows.Controls;

namespace Tallavel.Access.Commons.Settings.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.SettingsRingtoneViewModel"/>; it saves its settings when the page is left.
    /// </summary>
    public partial class SettingsRingtoneView : UserControl
    {
        public SettingsRingtoneView()
        {
            this.InitializeComponent();
        }
    }
}
