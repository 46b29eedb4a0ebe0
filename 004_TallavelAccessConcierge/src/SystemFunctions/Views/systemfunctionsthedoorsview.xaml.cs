/*
 * Filters a door list by mode and by a case-insensitive search on door names. The combo box and
 * the filter buttons both set the shared filter field, and the text box sets textFilter. Each path
 * calls VerifyFilteredView and then refreshes the view, so every door is tested again.
 * VerifyFilteredView hooks FilterAnalyzer onto the view of the DoorListDataView resource once that
 * view exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.DoormaticHandling;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    /// <summary>
    /// Interaction logic for systemfunctionsthedoorsview.xaml
    /// </summary>
    public partial class SystemFunctionsTheDoorsView : UserControl
    {

        #region Fields

        private ICollectionView filteredView;
        private DoorModeFilter filter;
        private string textFilter = string.Empty;
        /// <summary>
        /// Limits which column the text search applies to; FilterAnalyzer rejects every item unless
        /// this is All or Name.
        /// </summary>
        private ColumnTextFilter filterColumn;

        #endregion Fields

        public string TextFilter
        {
            get { return textFilter; }
            set
            {
                textFilter = value;
                filteredView?.Refresh();
            }
        }

        #region Constructors

        public SystemFunctionsTheDoorsView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        private void TallavelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Called before TextFilter is set so that the setter's Refresh reaches a view with
            // FilterAnalyzer attached.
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

            // Index 1 selects MatikActive and index 2 selects Favorites. Index 0, -1 when nothing
            // is selected, or any other index falls back to All.
            switch (comboBox.SelectedIndex)
            {
                case 1: //matik
                    filter = DoorModeFilter.MatikActive;
                    break;
                case 2: //favorites
                    filter = DoorModeFilter.Favorites;
                    break;

                default:
                    filter = DoorModeFilter.All;
                    break;
            }

            // Called after filter is set; the null-conditional Refresh covers the case where no
            // view was found.
            VerifyFilteredView();
            filteredView?.Refresh();
        }

        private void FilterDoors(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // A sender that matches none of the three buttons keeps the previous filter.
            if (sender.Equals(AllFilterButton))
            {
                filter = DoorModeFilter.All;
            }
            else if (sender.Equals(MatikFilterButton))
            {
                filter = DoorModeFilter.MatikActive;
            }
            else if (sender.Equals(MatikFavoritesButton))
            {
                filter = DoorModeFilter.Favorites;
            }           

            filteredView?.Refresh();
        }


        private void VerifyFilteredView()
        {
            if (filteredView != null)
            {
                return;
            }
            // A missing source or View leaves filteredView null, so the next event tries the
            // lookup again.
            var viewSource = FindResource("DoorListDataView") as CollectionViewSource;
            if (viewSource?.View == null)
            {
                return;
            }

            filteredView = viewSource.View;
            filteredView.Filter = FilterAnalyzer;
        }

        /// <summary>
        /// Mode checks run first: Favorites requires IsFavorite, and MatikActive requires Value to
        /// be true. A door that passes is kept only when filterColumn allows the name search and
        /// DisplayName contains textFilter, ignoring case; for example, "north" matches "North
        /// Gate".
        /// </summary>
        private bool FilterAnalyzer(object item)
        {
            var doormaticViewModel = item as DoormaticViewModel;
            if (doormaticViewModel == null)
            {
                return false;
            }

            if (filter == DoorModeFilter.Favorites && !doormaticViewModel.IsFavorite)
            {
                return false;
            }

            if (filter == DoorModeFilter.MatikActive && !doormaticViewModel.Value)
            {
                return false;
            }

            return (filterColumn == ColumnTextFilter.All || filterColumn == ColumnTextFilter.Name)
                   && doormaticViewModel.DisplayName.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
