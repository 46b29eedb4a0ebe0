/*
 * Filters a list of state points by a category chosen with buttons and by text typed into a search
 * box. The list is shown through the CollectionViewSource resource "StatePointListDataView".
 * VerifyFilteredView fetches that view on the first click or text change and attaches the
 * predicate once. After that, each change to the category or text field ends with a Refresh, which
 * reruns FilterStatePointAnalyzer over every item. To stay visible, an item must pass its category
 * test and contain the search text in its display name.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.SwitchingFunctions.Views
{
    /// <summary>
    ///     Interaction logic for SwitchingFunctionsWorkplaceView.xaml
    /// </summary>
    public partial class SwitchingFunctionsWorkplaceView : UserControl
    {
        #region member

        /// <summary>
        /// Category set by the last recognised filter button and read by the predicate on each
        /// refresh.
        /// </summary>
        private ColumnFilter filter;

        private ICollectionView filteredView;

        /// <summary>
        /// Starts empty, and IndexOf with an empty string returns 0, so every display name matches
        /// until text is typed.
        /// </summary>
        private string textFilter = string.Empty;

        #endregion

        #region properties

        #endregion

        #region ctor

        public SwitchingFunctionsWorkplaceView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region public methods

        public string TextFilter
        {
            get => this.textFilter;
            set
            {
                this.textFilter = value;
                // Before the view has been found this does nothing, but the stored text is still
                // applied once the predicate is attached.
                this.filteredView?.Refresh();
            }
        }

        #endregion

        #region private methods

        private void TallavelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Called before the text is stored so that the setter's Refresh has a view to act on.
            this.VerifyFilteredView();
            this.TextFilter = textBox.Text;
        }

        private void FilterObjects(object sender, RoutedEventArgs e)
        {
            this.VerifyFilteredView();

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
                // The switch contact button maps to Automation, which admits both timed and
                // stateless switch types.
                this.filter = ColumnFilter.Automation;
            }

            // A sender that matches no button keeps the previous category, but the view is still
            // refreshed.
            this.filteredView?.Refresh();
        }

        /// <summary>
        /// Example: with DoorOpener chosen, a DoorLight item fails at once. With All chosen, no
        /// type test applies, so "door" keeps "Front Door" through the case-insensitive search.
        /// </summary>
        private bool FilterStatePointAnalyzer(object item)
        {
            var sp = item as StatePointViewModel;
            if (sp == null)
            {
                return false;
            }

            if (this.filter.Equals(ColumnFilter.Automation))
            {
                if (!sp.StatePointType.Equals(StatePointType.SwitchTimed) && !sp.StatePointType.Equals(StatePointType.SwitchStateless))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.DoorLight))
            {
                if (!sp.StatePointType.Equals(StatePointType.DoorLight))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.DoorOpener))
            {
                if (!sp.StatePointType.Equals(StatePointType.Door))
                {
                    return false;
                }
            }

            if (this.filter.Equals(ColumnFilter.Favorites) && !sp.IsFavorite)
            {
                return false;
            }

            return sp.DisplayName.IndexOf(this.textFilter, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void VerifyFilteredView()
        {
            if (this.filteredView != null)
            {
                return;
            }

            var dataView = this.FindResource("StatePointListDataView") as CollectionViewSource;
            // If the resource or its view is missing, nothing is stored and the next event tries
            // again.
            if (dataView?.View == null)
            {
                return;
            }

            this.filteredView = dataView.View;
            this.filteredView.Filter = this.FilterStatePointAnalyzer;
        }

        #endregion
    }
}
