using System.Windows.Controls;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.EmptyPageViewModel"/>, the page with no content.
    /// </summary>
    public partial class EmptyPageView : UserControl
    {
        public EmptyPageView()
        {
            this.InitializeComponent();
        }
    }
}
