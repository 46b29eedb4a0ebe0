/*
 * Code-behind for the about page item; it only loads the content defined in XAML and has no
 * further behaviour.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.ClientInfo
{
    /// <summary>
    /// Interaktionslogik für AboutWorkItemPageView.xaml
    /// </summary>
    public partial class AboutWorkItemPageView : UserControl
    {
        public AboutWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
