/*
 * Drives the call rerouting page. A combo box turns its selected index into a TimeSpanType delay
 * on the configuration view model. A search box and contact type buttons filter the
 * RedirectionListDataView collection view. The filter state lives in two fields read by
 * FilterContactTypeAnalyzer, and every change is applied by refreshing the view.
 * VerifyFilteredView attaches the predicate on first use, so each handler calls it before changing
 * state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    /// <summary>
    /// Interaction logic for CallReroutingPageWorkItemView.xaml
    /// </summary>
    public partial class CallReroutingPageWorkItemView
    {
        private CallReroutingTargetFilter filter_;
        private ICollectionView filteredView_;
        private string textFilter_ = string.Empty;

        /// <inheritdoc />
        public CallReroutingPageWorkItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The offered delays are the TimeSpanType values after Inactive, in their order.
        /// </summary>
        private void ComboBoxForwardAfter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so that case is skipped. Adding one
            // skips the first enum value: index 0 picks the second TimeSpanType value, and index 2
            // picks the fourth. The enum therefore needs at least one more value than the combo
            // box has items.
            if (DataContext is Tallavel.Access.Concierge.ViewModels.SystemFunctions.CallReroutingPageWorkItemViewModel viewModel && ComboBoxForwardAfter.SelectedIndex >= 0)
                viewModel.ConfigurationViewModel.RouteCallAfter = Enum.GetValues<TimeSpanType>()[ComboBoxForwardAfter.SelectedIndex + 1];
        }

        /// <summary>
        /// Acts as the search string for the filter
        /// </summary>
        public string TextFilter
        {
            set
            {
                textFilter_ = value;
                // Refreshing the view makes FilterContactTypeAnalyzer run against the new text.
                filteredView_?.Refresh();
            }

            get => textFilter_;
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            // Any TextBox that raises this handler sets the search text. No specific box is
            // checked here.
            if (textBox == null)
            {
                return;
            }

            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        private void FilterContacts(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // Each button sets one target filter. If the sender matches no button, the current
            // filter stays as it is.
            if (sender.Equals(AllFilterButton))
            {
                filter_ = CallReroutingTargetFilter.All;
            }
            else if (sender.Equals(InternalFilterButton))
            {
                filter_ = CallReroutingTargetFilter.Internals;
            }
            else if (sender.Equals(ConciergeFilterButton))
            {
                filter_ = CallReroutingTargetFilter.Concierges;
            }
            else if (sender.Equals(GroupFilterButton))
            {
                filter_ = CallReroutingTargetFilter.Groups;
            }

            filteredView_?.Refresh();
        }

        private bool FilterContactTypeAnalyzer(object item)
        {
            var viewModel = item as CallReroutingViewModel;

            if (viewModel == null)
            {
                return false;
            }

            // Each check applies only when its filter value is selected. With All, none of them
            // match, so only the name search decides.
            if (filter_.Equals(CallReroutingTargetFilter.Internals) && !viewModel.EntityType.Equals(VCardViewModelType.Internal))
            {
                return false;
            }

            // The predicate also handles Externals and Doors, which none of the buttons in
            // FilterContacts set.
            if (filter_.Equals(CallReroutingTargetFilter.Externals) && !viewModel.EntityType.Equals(VCardViewModelType.External))
            {
                return false;
            }

            if (filter_.Equals(CallReroutingTargetFilter.Concierges) && !viewModel.EntityType.Equals(VCardViewModelType.Concierge))
            {
                return false;
            }

            if (filter_.Equals(CallReroutingTargetFilter.Doors) && !viewModel.EntityType.Equals(VCardViewModelType.Door))
            {
                return false;
            }

            if (filter_.Equals(CallReroutingTargetFilter.Groups) && !viewModel.EntityType.Equals(VCardViewModelType.Group))
            {
                return false;
            }

            // The name match ignores case. An empty text keeps every row of the allowed type.
            return viewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void VerifyFilteredView()
        {
            // Once a view is stored, it is kept, even if the resource later exposes a different
            // View. The predicate stays on that first view.
            if (filteredView_ != null)
            {
                return;
            }

            var collectionViewSource = FindResource("RedirectionListDataView") as CollectionViewSource;
            // If the resource has no View yet, nothing is stored, and the next handler call tries
            // again.
            if (collectionViewSource?.View == null)
            {
                return;
            }

            filteredView_ = collectionViewSource.View;
            filteredView_.Filter = FilterContactTypeAnalyzer;
        }
    }
}
