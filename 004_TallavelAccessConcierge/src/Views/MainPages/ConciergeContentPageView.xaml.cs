using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for ConciergeContentPageView.xaml: the content page of the
    /// ConciergeContentPageViewModel, found by its name.
    /// </summary>
    public partial class ConciergeContentPageView : UserControl
    {
        public ConciergeContentPageView()
        {
            InitializeComponent();
        }
    }
}
