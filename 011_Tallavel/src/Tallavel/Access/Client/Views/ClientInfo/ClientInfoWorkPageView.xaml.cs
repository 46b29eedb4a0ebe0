/*
 * Code-behind for the client info work page; it only loads the content defined in XAML and
 * contains no other code.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.ClientInfo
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
