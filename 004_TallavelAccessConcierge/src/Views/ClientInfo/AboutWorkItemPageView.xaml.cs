/*
 * Code-behind for the about page; its constructor only loads the XAML-defined layout, with no
 * further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.ClientInfo
{
    /// <summary>
    /// Interaction logic for AboutWorkItemPageView.xaml
    /// </summary>
    public partial class AboutWorkItemPageView : UserControl
    {
        public AboutWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
