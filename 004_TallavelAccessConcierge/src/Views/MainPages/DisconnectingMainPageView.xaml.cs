/*
 * Code-behind for the disconnecting page control. It only loads the XAML-defined content and has
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for DisconnectingMainPageView.xaml
    /// </summary>
    public partial class DisconnectingMainPageView : UserControl
    {

        #region Constructors

        public DisconnectingMainPageView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
