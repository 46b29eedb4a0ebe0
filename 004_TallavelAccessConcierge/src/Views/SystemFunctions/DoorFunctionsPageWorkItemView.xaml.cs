/*
 * Filters the door list of the door functions page. A search box, a combo box and filter buttons
 * set fields that FilterAnalyzer reads. The text box and the buttons then refresh the view of the
 * DoorListDataView resource. VerifyFilteredView attaches the predicate the first time a view is
 * available and keeps that view afterwards. A double-click on a row passes the selected door to
 * the view model's command.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.Concierge.ViewModels.SystemFunctions;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;

namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    /// <summary>
    /// Interaction logic for DoorFunctionsPageWorkItemView.xaml
    /// </summary>
    public partial class DoorFunctionsPageWorkItemView
    {
        private ICollectionView filteredView_;
        private DoorModeFilter filter_;
        /// <summary>
        /// Its value decides whether the name search is applied at all. Any value other than All or
        /// Name hides every row.
        /// </summary>
        private ColumnTextFilter filterColumn_;
        private string textFilter_ = string.Empty;

        /// <inheritdoc />
        public DoorFunctionsPageWorkItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts as the search string for the filter
        /// </summary>
        public string TextFilter
        {
            set
            {
                textFilter_ = value;
                // The new text is applied through Refresh, which runs FilterAnalyzer on every door
                // again.
                filteredView_?.Refresh();
            }

            get => textFilter_;
        }

        private void DoorList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as DoorFunctionsPageWorkItemViewModel)?.RowDoubleClickCommand?.Execute(DoorList.SelectedItem);
        }

        private void TallavelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // Attaching the filter before setting TextFilter lets that setter's Refresh already
            // filter.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        private void TallavelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox == null)
            {
                return;
            }

            // Index 1 selects MatikActive and index 2 selects Favorites. Index 0, -1 or any other
            // index falls back to All. This handler only stores the filter and does not refresh,
            // so the list shows the change at the next Refresh, such as one caused by a text
            // change.
            switch (comboBox.SelectedIndex)
            {
                case 1:
                    filter_ = DoorModeFilter.MatikActive;
                    break;

                case 2:
                    filter_ = DoorModeFilter.Favorites;
                    break;

                default:
                    filter_ = DoorModeFilter.All;
                    break;
            }
        }

        private void FilterDoors(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            if (sender.Equals(AllFilterButton))
            {
                filter_ = DoorModeFilter.All;
            }
            else if (sender.Equals(MatikFilterButton))
            {
                filter_ = DoorModeFilter.MatikActive;
            }
            else if (sender.Equals(MatikFavoritesButton))
            {
                filter_ = DoorModeFilter.Favorites;
            }

            // The view is refreshed even when the sender matched none of the three buttons.
            filteredView_?.Refresh();
        }

        private void VerifyFilteredView()
        {
            // After the first successful call, the stored view is kept, even if the resource's
            // View is replaced later.
            if (filteredView_ != null)
            {
                return;
            }

            var collectionViewSource = FindResource("DoorListDataView") as CollectionViewSource;
            if (collectionViewSource?.View == null)
            {
                // No view is stored while the resource has none, so refreshes stay skipped until a
                // later call succeeds.
                return;
            }

            filteredView_ = collectionViewSource.View;
            filteredView_.Filter = FilterAnalyzer;
        }

        private bool FilterAnalyzer(object item)
        {
            var viewModel = item as DoorFunctionViewModel;

            if (viewModel == null)
            {
                return false;
            }

            if (filter_ == DoorModeFilter.Favorites && !viewModel.IsFavorite)
            {
                return false;
            }

            // MatikActive keeps only doors whose Value is true.
            if (filter_ == DoorModeFilter.MatikActive && !viewModel.Value)
            {
                return false;
            }

            // The column check comes after the mode checks. With any column other than All or
            // Name, even an empty search hides the row.
            if (filterColumn_ != ColumnTextFilter.All && filterColumn_ != ColumnTextFilter.Name)
            {
                return false;
            }

            // The match ignores case. An empty text matches every name, because IndexOf of an
            // empty string is 0.
            return viewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
