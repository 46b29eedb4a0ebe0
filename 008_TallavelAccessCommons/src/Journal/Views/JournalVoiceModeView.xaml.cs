/*
 * Filters and selects voicemail journal entries in a list. Each event handler first calls
 * VerifyFilteredView, which attaches FilterAnalyzer to the view from the VoicemailListDataView
 * resource. Then the handler updates one criterion (search text, search column or status filter)
 * and refreshes the view. Refreshing runs FilterAnalyzer on every item. Grid selection and context
 * menu opening go to a JournalVoiceModeViewModel data context when there is one.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.Commons.Journal.Views;
using Tallavel.Access.ControlLibrary.Converters;

namespace Tallavel.Access.Commons.Journal.Views
{
    /// <summary>
    /// Interaction logic for JournalVoiceModeView.xaml
    /// </summary>
    public partial class JournalVoiceModeView : UserControl
    {
        #region Constructor

        public JournalVoiceModeView()
        {
            InitializeComponent();
        }

        #endregion

        #region Members
        /// <summary>
        /// Null until VerifyFilteredView finds a non-null view in the VoicemailListDataView
        /// resource; every Refresh call is skipped until then.
        /// </summary>
        private ICollectionView filteredView;

        private string textFilter = string.Empty;
        private SearchColumnFilter searchColumn;

        private VoicemailEntryFilter filter;
        #endregion

        #region Properties

        public string TextFilter
        {
            get => textFilter;
            set
            {
                textFilter = value;
                // Every assignment refreshes the view, even if the text is unchanged.
                filteredView?.Refresh();
            }
        }

        #endregion

        #region Event-Handler

        /// <summary>
        /// Fired when clicking the select all button. Selects all voicemails in the list, or unselects them if all are already selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
            var listCount = VoicemailList.Items.Count;
            var selected = VoicemailList.SelectedItems.Count;
            // An empty list also gives zero on both sides, so it takes the unselect branch.
            if (listCount.Equals(selected))
                VoicemailList.UnselectAll();
            else
                VoicemailList.SelectAll();
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;
            // Ensures the filter predicate is attached before the new text triggers a refresh.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        private void SearchSelection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VerifyFilteredView();

            var columnFilter = SearchColumnFilter.All;
            var selectionBox = sender as ControlLibrary.Controls.TallavelComboBox;
            if (selectionBox != null)
            {
                var selectedIndex = selectionBox.SelectedIndex;
                // An index with no matching SearchColumnFilter value keeps the All default.
                if (Enum.IsDefined(typeof(SearchColumnFilter), selectedIndex))
                    columnFilter = (SearchColumnFilter) selectedIndex;
            }

            searchColumn = columnFilter;

            filteredView?.Refresh();
        }

        private void FilterButton_OnChecked(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // A sender that is none of the three buttons leaves the current filter unchanged, but
            // the view is still refreshed.
            if (sender.Equals(AllFilterButton))
                filter = VoicemailEntryFilter.All;
            else if (sender.Equals(UnrecognizedFilterButton))
                filter = VoicemailEntryFilter.NewVoicemails;
            else if (sender.Equals(AcknowledgedFilterButton))
                filter = VoicemailEntryFilter.ListenedVoicemails;

            filteredView?.Refresh();
        }

        /// <summary>
        /// The grid's selected rows are the view model's selection list, which the delete acts on.
        /// </summary>
        private void VoicemailList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without that view model as the data context, selection changes are not passed on.
            if (DataContext is Tallavel.Access.Commons.Journal.ViewModels.JournalVoiceModeViewModel viewModel)
                viewModel.SelectedVoicemailJournalEntryList = VoicemailList.SelectedItems;
        }

        private void VoicemailList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (DataContext as Tallavel.Access.Commons.Journal.ViewModels.JournalVoiceModeViewModel)?.ContextActionsOpeningCommand.Execute(VoicemailList.SelectedItem);
        }

        #endregion

        #region Methods

        private void VerifyFilteredView()
        {
            // Runs the lookup at most once successfully; a missing view leaves the field null, so
            // the next handler call tries again.
            if (filteredView != null)
                return;

            if (FindResource("VoicemailListDataView") is CollectionViewSource cvs && cvs.View != null)
            {
                filteredView = cvs.View;
                filteredView.Filter = FilterAnalyzer;
            }
        }

        /// <summary>
        /// Status is checked first, then the search text against the chosen column. With All, name,
        /// number and date are tried in that order, and the first match wins. For example, text
        /// "12" not in the name but in the number is accepted. A single column returns that
        /// column's result alone. An empty search text matches in every column, because IndexOf
        /// with an empty string returns zero.
        /// </summary>
        private bool FilterAnalyzer(object item)
        {
            // Items that are not voicemail entry view models are always hidden.
            if (!(item is VoicemailJournalEntryViewModel entry))
                return false;

            if (filter.Equals(VoicemailEntryFilter.ListenedVoicemails) && entry.IsUnacknowledged)
                return false;

            if (filter.Equals(VoicemailEntryFilter.NewVoicemails) && !entry.IsUnacknowledged)
                return false;

            if (searchColumn.Equals(SearchColumnFilter.All) || searchColumn.Equals(SearchColumnFilter.Name))
            {
                var nameMatches = entry.DisplayName.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                // With All, a failed name match falls through to the number check instead of
                // returning false.
                if (nameMatches || !searchColumn.Equals(SearchColumnFilter.All))
                    return nameMatches;
            }
            if (searchColumn.Equals(SearchColumnFilter.All) || searchColumn.Equals(SearchColumnFilter.Number))
            {
                var numberMatches = entry.CallNumber.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                if (numberMatches || !searchColumn.Equals(SearchColumnFilter.All))
                    return numberMatches;
            }
            // For Date, or when All found nothing earlier, this result is final.
            if (searchColumn.Equals(SearchColumnFilter.All) || searchColumn.Equals(SearchColumnFilter.Date))
            {
                var converter = new ControlLibrary.Converters.DateTimeConverter();
                // The converter gets the "{0:g}" parameter and the current UI culture, so the
                // timestamp is searched as converted text rather than as a date value.
                var timeString = converter.Convert(entry.TimeStamp, typeof(string), "{0:g}", Thread.CurrentThread.CurrentUICulture)
                    ?.ToString();
                return timeString != null && timeString.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
            // Reached only when searchColumn is a value none of the blocks above handles.
            return false;
        }

        #endregion
    }
}
