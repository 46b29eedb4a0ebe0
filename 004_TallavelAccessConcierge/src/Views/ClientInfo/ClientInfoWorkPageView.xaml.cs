/*
 * Code-behind for the client info work page; its constructor only loads the XAML-defined layout,
 * with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.ClientInfo
{
    /// <summary>
    /// Interaction logic for ClientInfoWorkPageView.xaml
    /// </summary>
    public partial class ClientInfoWorkPageView : UserControl
    {        
        public ClientInfoWorkPageView()
        {
            InitializeComponent();
        }
    }
}
