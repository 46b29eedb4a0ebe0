/*
 * Code-behind for the license page item; it only loads the content defined in XAML and adds no
 * behaviour of its own.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.ClientInfo
{
    /// <summary>
    /// Interaktionslogik für LicenseWorkItemPageView.xaml
    /// </summary>
    public partial class LicenseWorkItemPageView : UserControl
    {
        public LicenseWorkItemPageView()
        {
            InitializeComponent();
        }
    }
}
