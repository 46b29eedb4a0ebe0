/*
 * Code-behind for a user control whose content is all declared in XAML and loaded in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Localization;

namespace Tallavel.Access.Concierge.TallavelConnect.Views
{
    /// <summary>
    ///     Interaction logic for TallavelConnectContentView.xaml
    /// </summary>
    public partial class TallavelConnectContentView : UserControl
    {
        #region ctor

        public TallavelConnectContentView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
