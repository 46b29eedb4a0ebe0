using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.ActiveCallArea
{
    /// <summary>
    /// Interaction logic for ClientActiveCallAreaView.xaml
    /// </summary>
    public partial class ClientActiveCallAreaView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view adds no code-behind logic.
        /// </summary>
        public ClientActiveCallAreaView()
        {
            InitializeComponent();
        }
    }
}
