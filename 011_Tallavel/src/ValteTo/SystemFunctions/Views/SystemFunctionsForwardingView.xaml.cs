/*
 * Code-behind for the forwarding page's control, whose constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace ValteTo.SystemFunctions.Views
{
    public partial class SystemFunctionsForwardingView : UserControl
    {
        public SystemFunctionsForwardingView()
        {
            this.InitializeComponent();
        }
    }
}
