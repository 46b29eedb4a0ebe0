/*
 * Code-behind for the automation work page; it only loads the content defined in XAML and holds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Automation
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
