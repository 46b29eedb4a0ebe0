/*
 * Code-behind for the direct dial view; its constructor only builds the XAML-defined content with
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.DirectDial.Views
{
    /// <summary>
    /// Interaction logic for DirectDialView.xaml.
    /// </summary>
    public partial class DirectDialView : UserControl
    {
        #region Constructor

        public DirectDialView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
