using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.ControlLibrary.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
    /// <summary>
    ///     Interaction logic for LogOnPageView.xaml
    /// </summary>
    public partial class LogOnPageView : UserControl
    {
        #region ctor

        /// <summary>
        /// Log-on fields and update-check buttons are declared in XAML; only the password is handed on here.
        /// </summary>
        public LogOnPageView()
        {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// A password box cannot be bound: each change is handed on to the view model.
        /// </summary>
        private void PwdPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is LogOnPageViewModel viewModel)
            {
                viewModel.Password = this.PwdPasswordBox.Password;
            }
        }
    }
}
