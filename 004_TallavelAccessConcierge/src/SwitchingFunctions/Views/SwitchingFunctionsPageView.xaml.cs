/*
 * Code-behind for a user control that does no more than load its XAML content when constructed.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.SwitchingFunctions.Views
{
    public partial class SwitchingFunctionsPageView : UserControl
    {
        public SwitchingFunctionsPageView()
        {
            this.InitializeComponent();
        }
    }
}
