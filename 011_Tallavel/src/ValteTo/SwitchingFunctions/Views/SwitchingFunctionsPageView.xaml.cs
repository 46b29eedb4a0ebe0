/*
 * Code-behind for a user control whose constructor only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace ValteTo.SwitchingFunctions.Views
{
    public partial class SwitchingFunctionsPageView : UserControl
    {
        public SwitchingFunctionsPageView()
        {
            this.InitializeComponent();
        }
    }
}
