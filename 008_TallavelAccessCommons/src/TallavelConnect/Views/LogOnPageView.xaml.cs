using System.Windows.Controls;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.ControlLibrary.ViewModels;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    /// <summary>
    ///     Interaction logic for LogOnPageView.xaml
    /// </summary>
    public partial class LogOnPageView : UserControl
    {
        #region ctor

        /// <summary>
        /// Code-behind holds no logic; log-on fields and update-check buttons are declared in XAML.
        /// </summary>
        public LogOnPageView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
