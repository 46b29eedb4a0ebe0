/*
 * Filters a voicemail list held in the "VoiceMailListDataView" resource using three inputs:
 * acknowledgement state, a search column and a search text. The handlers for filter buttons, the
 * column combo box and the text box each update one field. They then refresh the view, whose
 * predicate was attached lazily on first use. The predicate checks acknowledgement state first and
 * then matches the text against name, number or formatted timestamp. Grid selection is handed to
 * the view model, and a button toggles between selecting and clearing all.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler;
using VoiceMailRecordHandler = Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;

namespace Tallavel.Access.Concierge.Views.Journal;

/// <summary>
/// Interaction logic for VoiceMailRecordWorkItemPageView.xaml
/// </summary>
// ReSharper disable once RedundantExtendsListEntry
public partial class VoiceMailRecordWorkItemPageView : UserControl
{
    #region Fields

    /// <summary>
    /// Stays null until the resource's view exists; each handler retries attaching it.
    /// </summary>
    private ICollectionView? filteredView_;
    /// <summary>
    /// Which field the search text is compared against; All tries name, then number, then date.
    /// </summary>
    private SearchColumnFilter searchColumn_ = SearchColumnFilter.All;
    private string textFilter_ = string.Empty;
    private VoiceMailRecordFilter filter_;

    #endregion

    #region Constructors

    public VoiceMailRecordWorkItemPageView()
    {
        InitializeComponent();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Setting the text refreshes right away if the view is attached. Otherwise the text waits for
    /// the next refresh.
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

    #endregion

    #region Private Methods

    /// <summary>
    /// The grid's selected items are the view model's selection list, which delete acts on.
    /// </summary>
    private void VoicemailList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is VoiceMailRecordWorkItemPageViewModel viewModel)
            viewModel.SelectedVoiceMailRecords = VoicemailList.SelectedItems;
    }

    /// <summary>
    /// Toggles selection. With 5 items and 5 selected it clears them; with 3 of 5 selected it
    /// selects all.
    /// </summary>
    private void JournalVoiceSelectAllButton_OnClick(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();

        // Counts compared are those of the list control itself, taken after the filter is ensured.
        int displayCount = VoicemailList.Items.Count;
        int selectedCount= VoicemailList.SelectedItems.Count;

        if (displayCount.Equals(selectedCount))
        {
            VoicemailList.UnselectAll();
        }
        else
        {
            VoicemailList.SelectAll();
        }
    }


    /// <summary>
    /// Each keystroke refreshes the list with the full current text.
    /// </summary>
    private void FilterContentTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox filterTextBox)
        {
            return;
        }

        VerifyFilteredView();
        TextFilter = filterTextBox.Text;
    }

    /// <summary>
    /// The combo box index is used directly as the enum value. Any other sender, an index of -1 or
    /// an index with no enum member falls back to All.
    /// </summary>
    private void FilterColumnSelectionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        VerifyFilteredView();

        var newMode = SearchColumnFilter.All;

        if (sender is TallavelComboBox filterComboBox)
        {
            var comboBoxIndex = filterComboBox.SelectedIndex;
            if (Enum.IsDefined(typeof(SearchColumnFilter), comboBoxIndex))
            {
                newMode = (SearchColumnFilter)comboBoxIndex;
            }
        }

        searchColumn_ = newMode;

        filteredView_?.Refresh();
    }

    /// <summary>
    /// Maps the checked button to a state filter. An unrecognised sender keeps the old filter and
    /// still refreshes.
    /// </summary>
    private void FilterButton_OnChecked(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();

        if (sender.Equals(AllFilterButton))
        {
            filter_ = VoiceMailRecordFilter.All;
        }

        else if (sender.Equals(UnrecognizedFilterButton))
        {
            filter_ = VoiceMailRecordFilter.NewVoiceMails;
        }
        else if (sender.Equals(AcknowledgedFilterButton))
        {
            filter_ = VoiceMailRecordFilter.AcknowledgedVoiceMails;
        }

        filteredView_?.Refresh();
    }
    
    /// <summary>
    /// Attaches the predicate at most once. If the source has no view yet, a later call retries.
    /// </summary>
    private void VerifyFilteredView()
    {
        if (filteredView_ is not null)
        {
            return;
        }

        var collectionViewSource = FindResource("VoiceMailListDataView") as CollectionViewSource;

        if (collectionViewSource?.View is null)
        {
            return;
        }

        filteredView_ = collectionViewSource.View;
        filteredView_.Filter = FilterAnalyzer;
    }

    /// <summary>
    /// Acknowledgement state is checked first. After that, the first matching column decides the
    /// result.
    /// </summary>
    private bool FilterAnalyzer(object item)
    {
        if (item is not VoiceMailRecordHandler.VoiceMailRecordViewModel voicemailRecordViewModel)
        {
            return false;
        }

        // Acknowledged mode hides unacknowledged records, and NewVoiceMails hides acknowledged
        // ones; All skips both checks.
        if (filter_.Equals(VoiceMailRecordFilter.AcknowledgedVoiceMails) && voicemailRecordViewModel.IsUnacknowledged)
        {
            return false;
        }

        if (filter_.Equals(VoiceMailRecordFilter.NewVoiceMails) && !voicemailRecordViewModel.IsUnacknowledged)
        {
            return false;
        }


        if (searchColumn_ is SearchColumnFilter.All or SearchColumnFilter.Name)
        {
            var nameMatches = voicemailRecordViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            // Under All, a name match returns true at once, while a miss falls through to the
            // number. Under Name, the result returns directly.
            if (nameMatches || searchColumn_ is SearchColumnFilter.Name)
            {
                return nameMatches;
            }
        }

        // For example, under All with text "555", a record whose name lacks "555" but whose number
        // contains it passes here.
        if (searchColumn_ is SearchColumnFilter.All or SearchColumnFilter.Number)
        {
            var numberMatches = voicemailRecordViewModel.CallNumber.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            if (numberMatches || searchColumn_ is SearchColumnFilter.Number)
            {
                return numberMatches;
            }
        }

        // Date is the last column tried, so under All its result is final.
        if (searchColumn_ is SearchColumnFilter.All or SearchColumnFilter.Date)
        {
            var dateTimeConverter = new ControlLibrary.Converters.DateTimeConverter();
            // Formats the timestamp with the general "{0:g}" pattern in the current UI culture, so
            // text must match the date as displayed there.
            var convertedDate = dateTimeConverter.Convert(voicemailRecordViewModel.TimeStamp, typeof(string), "{0:g}", System.Threading.Thread.CurrentThread.CurrentUICulture);

            var dateString = convertedDate?.ToString();

            // A null conversion result never matches.
            return dateString is not null && dateString.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        // do not display anything if no suitable / valid column type was used
        return false;
    }

    #endregion
}
