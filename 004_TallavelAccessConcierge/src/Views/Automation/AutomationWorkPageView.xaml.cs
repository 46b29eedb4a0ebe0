/*
 * Code-behind for the automation work page; its constructor only loads the XAML-defined layout,
 * with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.Automation
{
    /// <summary>
    /// Interaction logic for AutomationWorkPageView.xaml
    /// </summary>
    public partial class AutomationWorkPageView : UserControl
    {
        public AutomationWorkPageView()
        {
            InitializeComponent();
        }
    }
}
