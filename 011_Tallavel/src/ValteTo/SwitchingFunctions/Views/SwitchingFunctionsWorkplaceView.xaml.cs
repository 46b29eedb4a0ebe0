/*
 * Filters the state point list shown by this control by a category chosen with filter buttons and
 * by a case-insensitive name search typed into a text box. Both handlers first call
 * VerifyFilteredView. That method takes the view of the StatePointListDataView resource once and
 * installs FilterStatePointAnalyzer as its predicate. Each change then refreshes that view, so the
 * predicate reruns over every item, reading the shared textFilter and filter fields. Opening the
 * list's context menu hands the selected row to the data context's command.
 */
using Tallavel.Access.BusinessLogic.StatePointHandling;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;


namespace ValteTo.SwitchingFunctions.Views
{
    public partial class SwitchingFunctionsWorkplaceView : UserControl
    {
        /// <summary>
        /// Starts empty, and an empty search string matches every name because IndexOf returns 0
        /// for it.
        /// </summary>
        private string textFilter = string.Empty;
        /// <summary>
        /// Stays null until VerifyFilteredView finds the collection view, and refreshes are skipped
        /// until then.
        /// </summary>
        private ICollectionView filteredView;
        private ColumnFilter filter;

        public SwitchingFunctionsWorkplaceView()
        {
            this.InitializeComponent();
        }

        public string TextFilter
        {
            get { return this.textFilter; }
            set
            {
                // The value is kept even before the view exists, so the predicate uses it once it
                // is attached.
                this.textFilter = value;
                this.filteredView?.Refresh();
            }
        }

        private void TallavelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Attaching the filter before storing the text lets the first keystroke already narrow
            // the list.
            this.VerifyFilteredView();
            this.TextFilter = textBox.Text;
        }

        private void TallavelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The menu is built for the state point it is opened on; a right click selects that row first.
        /// </summary>
        private void AutomationObjectsList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (this.DataContext as Tallavel.Access.Commons.SwitchingFunctions.ViewModels.SwitchingFunctionsWorkplaceViewModel)?.ContextActionsOpeningCommand.Execute(this.AutomationObjectsList.SelectedItem);
        }

        private void FilterObjects(object sender, RoutedEventArgs e)
        {
            this.VerifyFilteredView();

            // A sender that matches none of the buttons leaves the previous category in place.
            if (sender.Equals(this.AllFilterButton))
            {
                this.filter = ColumnFilter.All;
            }
            else if (sender.Equals(this.FavoriteFilterButton))
            {
                this.filter = ColumnFilter.Favorites;
            }
            else if (sender.Equals(this.DoorLightFilterButton))
            {
                this.filter = ColumnFilter.DoorLight;
            }
            else if (sender.Equals(this.DoorOpenerFilterButton))
            {
                this.filter = ColumnFilter.DoorOpener;
            }
            else if (sender.Equals(this.SwitchContactFilterButton))
            {
                this.filter = ColumnFilter.Automation;
            }

            this.filteredView?.Refresh();
        }

        private bool FilterStatePointAnalyzer(object item)
        {
            // Items of any other type are hidden.
            if (!(item is StatePointViewModel viewModel))
            {
                return false;
            }

            // The Automation category keeps both timed and stateless switch points.
            if (this.filter.Equals(ColumnFilter.Automation))
            {
                if (!viewModel.StatePointType.Equals(StatePointType.SwitchTimed)
                && !viewModel.StatePointType.Equals(StatePointType.SwitchStateless))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.DoorLight))
            {
                if (!viewModel.StatePointType.Equals(StatePointType.DoorLight))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.DoorOpener))
            {
                if (!viewModel.StatePointType.Equals(StatePointType.DoorOpener))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.Favorites) && !viewModel.IsFavorite)
            {
                return false;
            }

            // Every category test has passed, so the name must also contain the search text; for
            // example "door" in "Front Door" gives index 6 and the row stays.
            return viewModel.DisplayName.IndexOf(this.textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
        private void VerifyFilteredView()
        {
            if (this.filteredView != null)
            {
                return;
            }

            // FindResource throws for a missing key, so this test only catches a resource of
            // another type or one whose View is not created yet. In that case filteredView stays
            // null and the next call tries again.
            if (!(this.FindResource("StatePointListDataView") is CollectionViewSource viewSource) || viewSource.View == null)
            {
                return;
            }

            this.filteredView = viewSource.View;
            this.filteredView.Filter = this.FilterStatePointAnalyzer;
        }
    }
}
