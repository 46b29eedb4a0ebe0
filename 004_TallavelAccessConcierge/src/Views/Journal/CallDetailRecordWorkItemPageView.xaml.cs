/*
 * Filters the call journal grid on this page in two ways. Buttons pick a direction and outcome
 * filter, and a search box matches text in a column chosen from a combo box. The FilterAnalyzer
 * predicate is attached to the "CallListDataView" collection view the first time the search text
 * changes or a filter button is clicked, and the list is shown unfiltered until then. Any later
 * change to a filter field refreshes the view, which runs the predicate again over its items. Grid
 * selection and row double-clicks are passed on to the page's view model.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;

namespace Tallavel.Access.Concierge.Views.Journal
{
    /// <summary>
    /// Interaction logic for CallDetailRecordWorkItemPageView.xaml
    /// </summary>
    public partial class CallDetailRecordWorkItemPageView : UserControl
    {
        #region Fields

        /// <summary>
        /// Null until VerifyFilteredView finds the resource's view; while it is null, every refresh
        /// call is skipped through the null-conditional operator.
        /// </summary>
        private ICollectionView _filteredView;

        /// <summary>
        /// The three fields below are what FilterAnalyzer reads. Their defaults (All, All, empty
        /// text) let every record through.
        /// </summary>
        private SearchColumnFilter _textSearchColumn = SearchColumnFilter.All;
        private CallJournalEntryFilter _filter = CallJournalEntryFilter.All;
        private string _textFilter = string.Empty;

        #endregion

        #region Constructor and Setup

        public CallDetailRecordWorkItemPageView()
        {
            InitializeComponent();
        }

        #endregion
        #region Properties

        public string TextFilter
        {
            get => _textFilter;

            set
            {
                _textFilter = value;
                // The view is refreshed so the predicate runs again with the new text. Before the
                // view is attached, only the field is stored.
                _filteredView?.Refresh();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// The grid's selected items are the view model's selection list, which delete and export
        /// act on.
        /// </summary>
        private void CallList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is set when DataContext is not this view model type.
            if (DataContext is CallDetailRecordWorkItemPageViewModel viewModel)
                viewModel.SelectedCallDetailRecords = CallList.SelectedItems;
        }

        /// <summary>
        /// Runs the view model's row command with a null parameter. It does nothing if DataContext
        /// is another type or the command is null.
        /// </summary>
        private void CallList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as CallDetailRecordWorkItemPageViewModel)?.RowDoubleClickCommand?.Execute(null);
        }

        /// <summary>
        /// Toggles selection. With 5 items and 5 selected, the counts are equal and everything is
        /// unselected. With 3 of 5 selected, all are selected. With an empty list, 0 equals 0, so
        /// it calls UnselectAll.
        /// </summary>
        private void SelectAllButton(object sender, RoutedEventArgs e)
        {
            int itemCount = CallList.Items.Count;
            int selectedItemCount = CallList.SelectedItems.Count;
            if (itemCount.Equals(selectedItemCount))
            {
                CallList.UnselectAll();
                return;
            }
            CallList.SelectAll();
        }


        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            // Attaches the predicate on first use. The text is then stored through TextFilter,
            // whose setter refreshes the view.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!(sender is ComboBox selector))
                return;

            // Maps the combo box index to a search column: 1 is Name, 2 is Number, 3 is Date. Any
            // other index, including 0 and -1 for no selection, means All.
            switch (selector.SelectedIndex)
            {
                case 1:
                    _textSearchColumn = SearchColumnFilter.Name;
                    break;
                case 2:
                    _textSearchColumn = SearchColumnFilter.Number;
                    break;
                case 3:
                    _textSearchColumn = SearchColumnFilter.Date;
                    break;
                default:
                    _textSearchColumn = SearchColumnFilter.All;
                    break;
            }

            // If the view is not attached yet, the new column is only stored and takes effect once
            // a text change or filter button attaches it.
            _filteredView?.Refresh();
        }


        /// <summary>
        /// Returns at once once the view is cached. If the resource is not a CollectionViewSource,
        /// or its View is null, the field stays null and the next call tries again. FindResource
        /// throws if the key is missing altogether.
        /// </summary>
        private void VerifyFilteredView()
        {
            if (_filteredView != null)
                return;

            if (!(FindResource("CallListDataView") is CollectionViewSource collection) || collection.View is null)
                return;

            _filteredView = collection.View;
            // Setting Filter makes the view call FilterAnalyzer for each item to decide its
            // visibility.
            _filteredView.Filter = FilterAnalyzer;
        }

        private void FilterJournalEntries(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // The sender is compared with each named button. A sender that matches none leaves
            // _filter unchanged, but the view is still refreshed.
            if (sender.Equals(AllFilterButton))
                _filter = CallJournalEntryFilter.All;
            else if (sender.Equals(AcceptedFilterButton))
                _filter = CallJournalEntryFilter.IncomingSuccess;
            else if (sender.Equals(DialedSuccessFilterButton))
                _filter = CallJournalEntryFilter.OutgoingSuccess;
            else if (sender.Equals(DialedFailedFilterButton))
                _filter = CallJournalEntryFilter.OutgoingMissed;
            else if (sender.Equals(MissedFilterButton))
                _filter = CallJournalEntryFilter.IncomingMissed;

            _filteredView?.Refresh();
        }

        // Text Filter
        // Filter mode filter
        private bool FilterAnalyzer(object item) 
        {

            // Items that are not call records are always hidden.
            if (!(item is CallDetailRecordViewModel model))
                return false;

            // Each filter other than All requires both a direction and an outcome. With
            // IncomingMissed, an outgoing record fails the !IsIncoming check, and an incoming
            // successful record fails the IsSuccess check.
            if (!_filter.Equals(CallJournalEntryFilter.All))
            {
                if (model.IsIncoming)
                {
                    if (_filter.Equals(CallJournalEntryFilter.OutgoingSuccess) || _filter.Equals(CallJournalEntryFilter.OutgoingMissed))
                        return false;
                }

                if (!model.IsIncoming)
                {
                    if (_filter.Equals(CallJournalEntryFilter.IncomingSuccess) || _filter.Equals(CallJournalEntryFilter.IncomingMissed))
                        return false;
                }

                if (model.IsSuccess)
                {
                    if (_filter.Equals(CallJournalEntryFilter.OutgoingMissed) || _filter.Equals(CallJournalEntryFilter.IncomingMissed))
                        return false;
                }

                if (!model.IsSuccess)
                {
                    if (_filter.Equals(CallJournalEntryFilter.OutgoingSuccess) || _filter.Equals(CallJournalEntryFilter.IncomingSuccess))
                        return false;
                }
            }

            // Text Filter

            // There are a bunch of filters for the display name: IS, START WITH, CONTAINS, ENDS WITH
            // In this case, this is true of we are filtering by name and are just using the CONTAINS functon.
            if (_textSearchColumn.Equals(SearchColumnFilter.All) || _textSearchColumn.Equals(SearchColumnFilter.Name))
            {
                // Empty text accepts any record that passed the direction filter. For the Number
                // and Date columns, an empty string also matches, because IndexOf returns 0.
                if (string.IsNullOrEmpty(_textFilter))
                    return true;

                bool nameMatches = model.DisplayName.IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                // With the All column, a name miss falls through to the number and date checks.
                // With the Name column, the result is final. Example: column All, text "12", name
                // "Anna", number "0412" gives a name miss, then a number match, so true.
                if (nameMatches || _textSearchColumn.Equals(SearchColumnFilter.Name))
                    return nameMatches;
            }

            if (_textSearchColumn.Equals(SearchColumnFilter.All) || _textSearchColumn.Equals(SearchColumnFilter.Number))
            {
                bool numberMatches = model.CallNumber.IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                if (numberMatches || _textSearchColumn.Equals(SearchColumnFilter.Number))
                    return numberMatches;
            }

            if (_textSearchColumn.Equals(SearchColumnFilter.All) || _textSearchColumn.Equals(SearchColumnFilter.Date))
            {
                // The date is matched against the timestamp as formatted by the current culture,
                // so the text a user must type depends on that culture's format.
                string stringifyTimeStamp = string.Format(CultureInfo.CurrentCulture, "{0}", model.TimeStamp);
                return stringifyTimeStamp.IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }


            // Reached only for a column value other than the four handled above.
            return false;
        }

        #endregion

    }
}
