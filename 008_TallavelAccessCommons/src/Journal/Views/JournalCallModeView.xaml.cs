/*
 * Code-behind for the call journal grid. It filters rows through the ICollectionView of the
 * CallListDataView resource, combining a direction and outcome filter, a search column and a
 * search text in FilterAnalyzer. The view is bound lazily on the first text change or filter
 * button press, because the resource view may not exist earlier. Row selection is pushed to the
 * view model, and CSV export writes either the selected rows or all of them.
 */
namespace Tallavel.Access.Commons.Journal.Views;

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.Commons.Journal.Views;
using Tallavel.Access.Commons.Journal.ViewModels;

public partial class JournalCallModeView
{
    /// <summary>
    /// Stays null until VerifyFilteredView finds the view. Before that, the Refresh calls do
    /// nothing and the changed values are only stored.
    /// </summary>
    private ICollectionView filteredView;
    private SearchColumnFilter textSearchColumn;
    private CallJournalEntryFilter filter;
    private string textFilter = string.Empty;

    public JournalCallModeView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Setting the text re-runs FilterAnalyzer over every item through Refresh.
    /// </summary>
    public string TextFilter
    {
        get { return this.textFilter; }
        set
        {
            this.textFilter = value;

            this.filteredView?.Refresh();
        }
    }

    protected void SelectAllButton(object sender, RoutedEventArgs e)
    {
        var itemCount = this.CallList.Items.Count;
        var selectedCount = this.CallList.SelectedItems.Count;

        // Acts as a toggle. With 5 items and 5 selected it unselects all; with 3 of 5 selected it
        // selects all; an empty list calls UnselectAll.
        if (itemCount.Equals(selectedCount))
        {
            this.CallList.UnselectAll();
        }
        else
        {
            this.CallList.SelectAll();
        }
    }

    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (!(sender is TextBox filterTextbox))
        {
            return;
        }

        // The view is attached first, so the Refresh in the setter applies the new text.
        this.VerifyFilteredView();
        this.TextFilter = filterTextbox.Text;
    }

    private void SaveAsCsv(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is not JournalCallModeViewModel ctx) return;

        var saveFileDialog = new Microsoft.Win32.SaveFileDialog() { DefaultExt = ".csv", Filter = "CSV (*.csv)|*.csv" };

        var dialogResult = saveFileDialog.ShowDialog();

        // A cancelled or closed dialog yields null or false, and nothing is written.
        if (!dialogResult.GetValueOrDefault())
        {
            return;
        }

        var filename = saveFileDialog.FileName;

        IList list;

        // With no rows selected, every item in the grid's Items is exported.
        if (this.CallList.SelectedItems.Count == 0)
        {
            list = this.CallList.Items;
        }
        else
        {
            list = this.CallList.SelectedItems;
        }

        JournalCallModeViewModel.Export(filename, list);
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!(sender is ComboBox filterCombo))
        {
            return;
        }

        // Index 0 and any unknown index search all columns. The list is filtered again at once.
        switch (filterCombo.SelectedIndex)
        {
            case 1:
                this.textSearchColumn = SearchColumnFilter.Name;
                break;
            case 2:
                this.textSearchColumn = SearchColumnFilter.Number;
                break;
            case 3:
                this.textSearchColumn = SearchColumnFilter.Date;
                break;
            default:
                this.textSearchColumn = SearchColumnFilter.All;
                break;
        }

        this.filteredView?.Refresh();
    }

    private void FilterJournalEntries(object sender, RoutedEventArgs e)
    {
        this.VerifyFilteredView();

        // A sender that matches no button leaves the filter unchanged but still refreshes.
        if (sender.Equals(this.AllFilterButton))
        {
            this.filter = CallJournalEntryFilter.All;
        }
        else if (sender.Equals(this.AcceptedFilterButton))
        {
            this.filter = CallJournalEntryFilter.IncomingSuccess;
        }
        else if (sender.Equals(this.DialedSuccessFilterButton))
        {
            this.filter = CallJournalEntryFilter.OutgoingSuccess;
        }
        else if (sender.Equals(this.DialedFailedFilterButton))
        {
            this.filter = CallJournalEntryFilter.OutgoingMissed;
        }
        else if (sender.Equals(this.MissedFilterButton))
        {
            this.filter = CallJournalEntryFilter.IncomingMissed;
        }

        this.filteredView?.Refresh();
    }

    /// <summary>
    /// The grid's selected rows are the view model's selection list, which the delete acts on.
    /// </summary>
    private void CallList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.DataContext is JournalCallModeViewModel viewModel)
        {
            viewModel.SelectedCallJournalEntryList = this.CallList.SelectedItems;
        }
    }

    /// <summary>
    /// Passes only the single SelectedItem, which is null when nothing is selected.
    /// </summary>
    private void CallList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        (this.DataContext as JournalCallModeViewModel)?.ContextActionsOpeningCommand.Execute(this.CallList.SelectedItem);
    }

    private void VerifyFilteredView()
    {
        // Once the filter is installed it is never replaced. A missing resource or a view not
        // created yet leaves the field null, so the next call retries.
        if (this.filteredView != null) return;

        if (!(this.FindResource("CallListDataView") is CollectionViewSource collection)) return;

        if (collection.View == null) return;

        this.filteredView = collection.View;

        this.filteredView.Filter = this.FilterAnalyzer;
    }

    /// <summary>
    /// Non-entry items are hidden. Each of the four specific filters keeps only entries that match
    /// both its direction and its outcome; for example, IncomingMissed keeps an entry that is
    /// incoming and not successful. The text search then applies.
    /// </summary>
    private bool FilterAnalyzer(object item)
    {
        if (!(item is CallJournalEntryViewModel callJournalEntry))
        {
            return false;
        }

        if (!this.filter.Equals(CallJournalEntryFilter.All))
        {
            if (callJournalEntry.IsIncoming)
            {
                if (this.filter.Equals(CallJournalEntryFilter.OutgoingSuccess))
                {
                    return false;
                }

                if (this.filter.Equals(CallJournalEntryFilter.OutgoingMissed))
                {
                    return false;
                }
            }
            if (!callJournalEntry.IsIncoming)
            {
                if (this.filter.Equals(CallJournalEntryFilter.IncomingSuccess))
                {
                    return false;
                }

                if (this.filter.Equals(CallJournalEntryFilter.IncomingMissed))
                {
                    return false;
                }
            }

            if (callJournalEntry.IsSuccess)
            {
                if (this.filter.Equals(CallJournalEntryFilter.OutgoingMissed))
                {
                    return false;
                }

                if (this.filter.Equals(CallJournalEntryFilter.IncomingMissed))
                {
                    return false;
                }
            }

            if (!callJournalEntry.IsSuccess)
            {
                if (this.filter.Equals(CallJournalEntryFilter.OutgoingSuccess))
                {
                    return false;
                }

                if (this.filter.Equals(CallJournalEntryFilter.IncomingSuccess))
                {
                    return false;
                }
            }
        }

        if (this.textSearchColumn.Equals(SearchColumnFilter.All)
            || this.textSearchColumn.Equals(SearchColumnFilter.Name))
        {
            // An empty search accepts every entry under All or Name.
            if (string.IsNullOrEmpty(this.textFilter))
            {
                return true;
            }

            if (callJournalEntry.DisplayName.IndexOf(this.textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return true;
            }

            // A Name-only search stops here, while All falls through to the number and then the
            // date.
            if (this.textSearchColumn.Equals(SearchColumnFilter.Name))
            {
                return false;
            }
        }

        if (this.textSearchColumn.Equals(SearchColumnFilter.All)
            || this.textSearchColumn.Equals(SearchColumnFilter.Number))
        {
            // A null CallNumber yields null, which is not >= 0, so under Number such entries are
            // hidden even when the search text is empty.
            if (callJournalEntry.CallNumber?.IndexOf(this.textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return true;
            }

            if (this.textSearchColumn.Equals(SearchColumnFilter.Number))
            {
                return false;
            }
        }

        if (this.textSearchColumn.Equals(SearchColumnFilter.All)
            || this.textSearchColumn.Equals(SearchColumnFilter.Date))
        {
            // The timestamp is matched as text in the current culture's format, so the search text
            // has to follow that format.
            var time = string.Format(CultureInfo.CurrentCulture, "{0}", callJournalEntry.TimeStamp);

            return time.IndexOf(this.textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        // Reached only for a column value that none of the branches above handle.
        return false;
    }
}
