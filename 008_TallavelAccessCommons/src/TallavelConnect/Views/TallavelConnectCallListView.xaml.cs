using System.Windows.Controls;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    public partial class TallavelConnectCallListView : UserControl
    {
        /// <summary>
        /// No code-behind logic; the XAML declares only an empty grid.
        /// </summary>
        public TallavelConnectCallListView()
        {
            this.InitializeComponent();
        }
    }
}
