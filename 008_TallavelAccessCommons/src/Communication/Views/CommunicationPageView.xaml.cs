/*
 * Code-behind for the communication page view. When the favorites toggle button becomes checked,
 * it asks the data context's favorite list to refresh its contact favorites.
 */
using Tallavel.Access.Commons.Communication.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Commons.Communication.Views
{
    /// <summary>
    /// Interaktionslogik für CommunicationPageView.xaml
    /// </summary>
    public partial class CommunicationPageView : UserControl
    {
        public CommunicationPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IsChecked is a nullable bool, so both false and null return early. Any data context that
        /// is not a communication page view model is ignored.
        /// </summary>
        private void DisplayFavoritesButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DisplayFavoritesButton.IsChecked != true)
                return;

            if (DataContext is CommunicationPageBaseViewModel viewModel)
                viewModel.FavoriteListViewModel.UpdateContactFavorites();
        }
    }
}
