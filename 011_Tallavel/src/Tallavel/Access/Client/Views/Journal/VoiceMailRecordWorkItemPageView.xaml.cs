/*
 * Filters a voicemail list held in the "VoiceMailListDataView" resource by acknowledged state and
 * by text searched in one or all columns. It also passes selection and double-click on to the view
 * model. The collection view's filter is attached lazily by VerifyFilteredView, which every search
 * and button handler calls before refreshing. FilterAnalyzer reads the three filter fields on each
 * refresh.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Converters;
using Tallavel.Access.DomainLogic.Handler;
using VoiceMailRecordHandler = Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
using DateTimeConverter = Tallavel.Access.ControlLibrary.Converters.DateTimeConverter;

namespace Tallavel.Access.Client.Views.Journal;

public partial class VoiceMailRecordWorkItemPageView : UserControl
{
    /// <summary>
    /// Null until VerifyFilteredView attaches the filter; refreshes before that are skipped.
    /// </summary>
    private ICollectionView filteredView_;
    private SearchColumnFilter searchColumn_ = SearchColumnFilter.All;
    private VoiceMailRecordFilter filter_;
    private string textFilter_ = string.Empty;

    public VoiceMailRecordWorkItemPageView()
    {
        InitializeComponent();
    }

    public string TextFilter
    {
        get => textFilter_;

        set
        {
            textFilter_ = value;
            filteredView_?.Refresh();
        }
    }

    private void JournalVoiceSelect_OnClick(object sender, RoutedEventArgs e)
    {
        // Also attaches the filter, so that using the select toggle first still enables later
        // filtering.
        VerifyFilteredView();

        var count = VoicemailList.Items.Count;
        var selectedCount = VoicemailList.SelectedItems.Count;

        if (count.Equals(selectedCount))
            VoicemailList.UnselectAll();
        else
            VoicemailList.SelectAll();
    }
     
    /// <summary>
    /// Null when the DataContext is another type, hence the null-conditional calls.
    /// </summary>
    private VoiceMailRecordWorkItemPageViewModel ViewModel => DataContext as VoiceMailRecordWorkItemPageViewModel;

    private void VoicemailList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Delete acts on this list of the selected records.
        if (ViewModel is { } viewModel)
            viewModel.SelectedVoiceMailRecords = VoicemailList.SelectedItems;
    }

    private void VoicemailList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ViewModel?.RowDoubleClickCommand?.Execute(null);
    }

    private void SearchTextTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        VerifyFilteredView();
        // Attaching first lets the setter's Refresh apply the new text.
        TextFilter = textBox.Text;
    }

    private void SearchSelectorComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        VerifyFilteredView();

        // Falls back to All when the sender is not a TallavelComboBox or its index is not a
        // defined enum value, for example -1 when nothing is selected.
        var filter = SearchColumnFilter.All;

        if (sender is TallavelComboBox tallavelComboBox)
        {
            var index = tallavelComboBox.SelectedIndex;
            if (Enum.IsDefined(typeof(SearchColumnFilter), index))
                filter = (SearchColumnFilter)index;
        }

        searchColumn_ = filter;
        filteredView_?.Refresh();
    }

    private void FilterButton_OnChecked(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();

        // A sender matching none of the buttons leaves filter_ as it was but still refreshes.
        if (sender.Equals(AllFilterButton))
            filter_ = VoiceMailRecordFilter.All;
        else if (sender.Equals(UnrecognizedFilterButton))
            filter_ = VoiceMailRecordFilter.NewVoiceMails;
        else if (sender.Equals(AcknowledgedFilterButton))
            filter_ = VoiceMailRecordFilter.AcknowledgedVoiceMails;

        filteredView_?.Refresh();
    }

    private void VerifyFilteredView()
    {
        if (filteredView_ != null)
            return;

        if (FindResource("VoiceMailListDataView") is not CollectionViewSource collectionViewSource)
            return;

        if (collectionViewSource.View == null)
            return;

        filteredView_ = collectionViewSource.View;
        filteredView_.Filter = FilterAnalyzer;
    }

    /// <summary>
    /// Non-voicemail items are hidden. Acknowledged hides unacknowledged records and NewVoiceMails
    /// hides acknowledged ones, while All keeps both.
    /// </summary>
    private bool FilterAnalyzer(object item)
    {
        if (item is not VoiceMailRecordHandler.VoiceMailRecordViewModel record)
            return false;

        if (filter_.Equals(VoiceMailRecordFilter.AcknowledgedVoiceMails) && record.IsUnacknowledged)
            return false;

        if (filter_.Equals(VoiceMailRecordFilter.NewVoiceMails) && !record.IsUnacknowledged)
            return false;

        if (searchColumn_.Equals(SearchColumnFilter.All) || searchColumn_.Equals(SearchColumnFilter.Name))
        {
            // No empty-text shortcut is needed, because IndexOf with an empty string returns 0, so
            // empty text matches every record.
            if (record.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            if (searchColumn_.Equals(SearchColumnFilter.Name))
                return false;
        }

        if (searchColumn_.Equals(SearchColumnFilter.All) || searchColumn_.Equals(SearchColumnFilter.Number))
        {
            if (record.CallNumber.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            if (searchColumn_.Equals(SearchColumnFilter.Number))
                return false;
        }

        // The date is matched against the converter's "{0:g}" short date-time text in the current
        // UI culture. If the conversion yields null, the lifted comparison is false and the record
        // is hidden.
        if (searchColumn_.Equals(SearchColumnFilter.All) || searchColumn_.Equals(SearchColumnFilter.Date))
            return new DateTimeConverter().Convert(record.TimeStamp, typeof(string), "{0:g}", Thread.CurrentThread.CurrentUICulture)?.ToString()?.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;

        // Reached only when the column value is none of All, Name, Number or Date.
        return false;
    }
}
