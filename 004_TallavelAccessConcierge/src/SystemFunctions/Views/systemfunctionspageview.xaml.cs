/*
 * Code-behind for the system functions page; its constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    /// <summary>
    /// Interaction logic for SystemFunctionsPageView.xaml
    /// </summary>
    public partial class SystemFunctionsPageView : UserControl
    {
        public SystemFunctionsPageView()
        {
            InitializeComponent();
        }
    }
}
