/*
 * Filters a call-record list held in the "CallListDataView" resource. Filtering uses direction and
 * outcome buttons plus a text search over one chosen column or all of them, and selection,
 * double-click, context-menu and export actions are passed on to the view model. The filter is
 * attached lazily by VerifyFilteredView on the first text change or button press. Until then,
 * every Refresh call is skipped. Each Refresh runs FilterAnalyzer against the three filter fields,
 * so handlers update a field first and refresh after it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.DomainLogic.Handler;
using CallDetailRecordHandler = Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;

namespace Tallavel.Access.Client.Views.Journal;

public partial class CallDetailRecordWorkItemPageView : UserControl
{
    /// <summary>
    /// Stays null until VerifyFilteredView finds the resource with a view, which means the
    /// null-conditional Refresh calls do nothing before that.
    /// </summary>
    private ICollectionView filteredView_;
    private SearchColumnFilter textSearchColumn_ = SearchColumnFilter.All;
    /// <summary>
    /// Set by the filter buttons; any value other than All enables the direction and outcome checks
    /// in FilterAnalyzer.
    /// </summary>
    private CallJournalEntryFilter filter_;
    private string textFilter_ = string.Empty;

    public CallDetailRecordWorkItemPageView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Storing the text re-runs the filter so the list follows each keystroke.
    /// </summary>
    public string TextFilter
    {
        get => textFilter_;

        set
        {
            textFilter_ = value;
            filteredView_?.Refresh();
        }
    }

    /// <summary>
    /// Toggles selection: if every item is already selected it clears the selection, otherwise it
    /// selects all; for example, 5 items with 3 selected leads to SelectAll.
    /// </summary>
    private void JournalCallSelect_OnClick(object sender, RoutedEventArgs e)
    {
        if (CallList.Items.Count.Equals(CallList.SelectedItems.Count))
            CallList.UnselectAll();
        else
            CallList.SelectAll();
    }

    /// <summary>
    /// Null when the DataContext is not this view model type, which is why every handler uses it
    /// null-conditionally.
    /// </summary>
    private CallDetailRecordWorkItemPageViewModel ViewModel => DataContext as CallDetailRecordWorkItemPageViewModel;

    private void JournalCallSave_OnClick(object sender, RoutedEventArgs e)
    {
        // Exports the selected records to a CSV file the user picks.
        ViewModel?.ExportCallDetailRecordsCommand.Execute(null);
    }

    private void CallList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Export and delete act on this list of the selected records.
        if (ViewModel is { } viewModel)
            viewModel.SelectedCallDetailRecords = CallList.SelectedItems;
    }

    private void CallList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ViewModel?.RowDoubleClickCommand?.Execute(null);
    }

    private void CallList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Passes the data context of the element the menu opened on, or null when the source is
        // not a FrameworkElement.
        ViewModel?.ContextActionsOpeningCommand?.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
    }

    private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        // The view is attached before the text is stored so that the setter's Refresh actually
        // applies the filter.
        VerifyFilteredView();
        TextFilter = textBox.Text;
    }

    private void SelectSearchComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox comboBox)
            return;

        // Index 1, 2 and 3 select Name, Number and Date; index 0, -1 (no selection) or any other
        // index falls back to All.
        switch (comboBox.SelectedIndex)
        {
            case 1:
                textSearchColumn_ = SearchColumnFilter.Name;
                break;

            case 2:
                textSearchColumn_ = SearchColumnFilter.Number;
                break;

            case 3:
                textSearchColumn_ = SearchColumnFilter.Date;
                break;

            default:
                textSearchColumn_ = SearchColumnFilter.All;
                break;
        }

        // This handler does not attach the view itself, so a column change made before any text or
        // button use is only stored and takes effect on a later refresh.
        filteredView_?.Refresh();
    }

    private void FilterJournalEntries(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();

        // The sender is matched by reference against each button; an unmatched sender leaves
        // filter_ unchanged but still refreshes.
        if (sender.Equals(AllFilterButton))
            filter_ = CallJournalEntryFilter.All;
        else if (sender.Equals(AcceptedFilterButton))
            filter_ = CallJournalEntryFilter.IncomingSuccess;
        else if (sender.Equals(DialedSuccessFilterButton))
            filter_ = CallJournalEntryFilter.OutgoingSuccess;
        else if (sender.Equals(DialedFailedFilterButton))
            filter_ = CallJournalEntryFilter.OutgoingMissed;
        else if (sender.Equals(MissedFilterButton))
            filter_ = CallJournalEntryFilter.IncomingMissed;

        filteredView_?.Refresh();
    }

    /// <summary>
    /// Attaches the filter at most once; if the resource is not a CollectionViewSource or has no
    /// view yet, it returns and a later call tries again.
    /// </summary>
    private void VerifyFilteredView()
    {
        if (filteredView_ != null)
            return;

        if (FindResource("CallListDataView") is not CollectionViewSource collectionViewSource)
            return;

        if (collectionViewSource.View == null)
            return;

        filteredView_ = collectionViewSource.View;
        filteredView_.Filter = FilterAnalyzer;
    }

    /// <summary>
    /// Any item that is not a call record is hidden.
    /// </summary>
    private bool FilterAnalyzer(object item)
    {
        if (item is not CallDetailRecordHandler.CallDetailRecordViewModel record)
            return false;
        // Each check rejects a mismatch in direction or outcome; for example, an incoming
        // successful record is dropped at the first check under OutgoingMissed but passes all four
        // under IncomingSuccess.
        if (!filter_.Equals(CallJournalEntryFilter.All))
        {
            if (record.IsIncoming)
                if (filter_.Equals(CallJournalEntryFilter.OutgoingSuccess) || filter_.Equals(CallJournalEntryFilter.OutgoingMissed))
                    return false;
            if (!record.IsIncoming)
                if (filter_.Equals(CallJournalEntryFilter.IncomingSuccess) || filter_.Equals(CallJournalEntryFilter.IncomingMissed))
                    return false;
            if (record.IsSuccess)
                if (filter_.Equals(CallJournalEntryFilter.OutgoingMissed) || filter_.Equals(CallJournalEntryFilter.IncomingMissed))
                    return false;
            if (!record.IsSuccess)
                if (filter_.Equals(CallJournalEntryFilter.OutgoingSuccess) || filter_.Equals(CallJournalEntryFilter.IncomingSuccess))
                    return false;
        }

        if (textSearchColumn_.Equals(SearchColumnFilter.All) || textSearchColumn_.Equals(SearchColumnFilter.Name))
        {
            // An empty search shows every record that passed the button filter; this shortcut is
            // only reached in All or Name mode.
            if (string.IsNullOrEmpty(textFilter_))
                return true;

            if (record.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            // In Name mode a name miss is final; in All mode the search falls through to the
            // number.
            if (textSearchColumn_.Equals(SearchColumnFilter.Name))
                return false;
        }

        if (textSearchColumn_.Equals(SearchColumnFilter.All) || textSearchColumn_.Equals(SearchColumnFilter.Number))
        {
            if (record.CallNumber.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            if (textSearchColumn_.Equals(SearchColumnFilter.Number))
                return false;
        }

        // The date is matched against the timestamp's default string form in the current culture,
        // so part of a date or time text can match.
        return (textSearchColumn_.Equals(SearchColumnFilter.All) || textSearchColumn_.Equals(SearchColumnFilter.Date))
              && $"{record.TimeStamp}".IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }
}
