using System.Windows.Controls;

namespace Tallavel.Access.Commons.ServicePanel.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.ServicePanelViewModel"/>: pick up, hang up, forward, the doors and the
    /// user's own door function.
    /// </summary>
    public partial class ServicePanelView : UserControl
    {
        public ServicePanelView()
        {
            this.InitializeComponent();
        }
    }
}
