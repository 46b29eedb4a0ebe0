/*
 * Code-behind for the license page; its constructor only loads the XAML-defined layout, with no
 * further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.ClientInfo
{
    /// <summary>
    /// Interaction logic for LicenseWorkItemPageView.xaml
    /// </summary>
    public partial class LicenseWorkItemPageView : UserControl
    {
        public LicenseWorkItemPageView()
        {
            InitializeComponent();
        }        
    }
}
