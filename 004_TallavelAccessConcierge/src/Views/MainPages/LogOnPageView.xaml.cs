using System.Windows;
using System.Windows.Controls;
using Ninject;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.MainPages;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for LogOnPageView.xaml
    /// </summary>
    public partial class LogOnPageView : UserControl
    {

        #region Constructors

        /// <summary>
        /// Name, password and address fields and buttons are declared in XAML; no logic here.
        /// </summary>
        public LogOnPageView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A PasswordBox cannot bind: the password is handed on to the view model here.
        /// </summary>
        private void PwdPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LogOnPageViewModel viewModel)
                viewModel.Password = PwdPasswordBox.Password;
        }

        #endregion
    }
}
