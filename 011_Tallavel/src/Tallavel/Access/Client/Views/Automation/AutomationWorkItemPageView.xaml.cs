/*
 * Filters a list of automation entries by kind or favourite status and by a search over display
 * names, and sends a double-clicked row to the page view model's command. The search box and the
 * filter buttons both feed one predicate. That predicate is attached to the view of the
 * "StatePointListDataView" collection source the first time either input is used. After each
 * change the view is refreshed, and the predicate reads the current kind choice and search text
 * from fields on every pass.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;

namespace Tallavel.Access.Client.Views.Automation
{
    /// <summary>
    /// Interaction logic for AutomationWorkItemPageView.xaml
    /// </summary>
    public partial class AutomationWorkItemPageView : UserControl
    {
        #region fields
        /// <summary>
        /// Read by the predicate on every refresh, so it has to be updated before the view is
        /// refreshed; the TextFilter setter does both, in that order.
        /// </summary>
        private string textFilter_ = string.Empty;
        /// <summary>
        /// Current kind choice. It stays at the enum's default until a filter button is pressed,
        /// and it keeps its last value when an unrecognised sender arrives.
        /// </summary>
        private ColumnFilter filter_;
        /// <summary>
        /// Null until VerifyFilteredView finds the collection source's view; every refresh is
        /// skipped while it is null.
        /// </summary>
        private ICollectionView filteredView_;

        #endregion

        #region properties
        public string TextFilter
        {
            get => textFilter_;
            set
            {
                // Stored before the refresh, because the refresh re-runs the predicate, which
                // reads this field.
                textFilter_ = value;
                filteredView_?.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationWorkItemPageView"/> class.<br/>
        /// Constructor
        /// </summary>
        public AutomationWorkItemPageView()
        {
            InitializeComponent();
        }

        #region Methods
        /// <summary>
        /// Returns true when an item passes both the kind test and the name test. The kind checks
        /// are separate ifs, but filter_ holds a single value, so at most one of them applies.
        /// ColumnFilter.All hits none of them and leaves only the name test. Example: with
        /// Automation chosen, a DoorOpener item is rejected, while a Switch item named "Hall Light"
        /// passes a search for "light".
        /// </summary>
        private bool FilterStatePointAnalyzer(object item)
        {

            // Objects of any other type are hidden.
            if (item is not AutomationViewModel statePoint)
                return false;

            if (filter_.Equals(ColumnFilter.Automation))
            {
                if (!statePoint.AutomationType.Equals(AutomationType.Impuls) &&
                    !statePoint.AutomationType.Equals(AutomationType.Switch))
                    return false;
            }

            if (filter_.Equals(ColumnFilter.DoorLight))
            {
                if (!statePoint.AutomationType.Equals(AutomationType.DoorLightSwitch))
                    return false;
            }

            if (filter_.Equals(ColumnFilter.DoorOpener))
            {
                if (!statePoint.AutomationType.Equals(AutomationType.DoorOpener))
                    return false;
            }

            if (filter_.Equals(ColumnFilter.Favorites))
            {
                if (!statePoint.IsFavorite)
                    return false;
            }

            return statePoint.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Attaches the predicate at most once. When the resource or its View does not exist yet,
        /// it returns without caching anything, so the next call tries again.
        /// </summary>
        private void VerifyFilteredView()
        {
            if (filteredView_ != null)
                return;

            if (FindResource("StatePointListDataView") is not CollectionViewSource listSource || listSource.View is null)
                return;

            filteredView_ = listSource.View;
            filteredView_.Filter = FilterStatePointAnalyzer;
        }

        #endregion
        #region UI methods

        /// <summary>
        /// ClickMethod if TextBox changed, this method is calling for refresh Listview
        /// based on Textfilter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (null == textBox)
                return;

            // Must run before the property is set, so the setter's refresh reaches a view that
            // already carries the predicate.
            VerifyFilteredView();
            TextFilter = textBox.Text;

        }

        /// <summary>
        /// Find a ContactFilter,return a filterview and into the filterview to <see cref="FilterStatePointAnalyzer(object)"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterObjects(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
            // Buttons are matched by reference. A sender that matches none of them leaves the
            // previous choice in place and only refreshes.
            if (sender.Equals(AllFilterButton))
                filter_ = ColumnFilter.All;
            else if (sender.Equals(FavoriteFilterButton))
                filter_ = ColumnFilter.Favorites;
            else if (sender.Equals(DoorLightFilterButton))
                filter_ = ColumnFilter.DoorLight;
            else if (sender.Equals(DoorOpenerFilterButton))
                filter_ = ColumnFilter.DoorOpener;
            else if (sender.Equals(SwitchContactFilterButton))
                filter_ = ColumnFilter.Automation;

            filteredView_?.Refresh();
        }

        /// <summary>
        /// OriginalSource is the innermost element under the pointer, and its DataContext is
        /// inherited from the row. Nothing runs when the view's DataContext is not the page view
        /// model or when its command is null.
        /// </summary>
        private void AutomationObjectsList_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The item of the clicked row is switched; a click outside the rows hands on none.
            (DataContext as ClientShared.ViewModels.Automation.AutomationWorkItemPageViewModel)?.RowDoubleClickCommand?.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
        }
        #endregion

    }
}
