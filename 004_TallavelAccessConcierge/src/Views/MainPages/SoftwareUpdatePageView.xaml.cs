/*
 * Code-behind for the software update page control. Its constructor only loads the XAML-defined
 * content, and it adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for SoftwareUpdatePageView.xaml
    /// </summary>
    public partial class SoftwareUpdatePageView : UserControl
    {

        #region Constructors

        public SoftwareUpdatePageView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
