/*
 * Code-behind for a user control that only loads its XAML-declared content on construction.
 */
using System.Windows.Controls;


namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    /// <summary>
    /// Interaktionslogik für TallavelConnectAlarmBarView.xaml
    /// </summary>
    public partial class TallavelConnectAlarmBarView : UserControl
    {
        public TallavelConnectAlarmBarView()
        {
            InitializeComponent();
        }
    }
}
