/*
 * Filters a redirection list by contact type and by a case-insensitive search on each item's
 * label. Button clicks and text changes both call VerifyFilteredView. The first time the view of
 * the RedirectionListDataView resource is available, it hooks FilterContactTypeAnalyzer onto that
 * view. The handlers then update the shared filter or textFilter field and refresh the view. The
 * predicate reads both fields on every refresh, so changing either one tests all items again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.Commons.Communication.Views;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    /// <summary>
    /// Interaction logic for systemfunctionsforwardingview.xaml
    /// </summary>
    public partial class SystemFunctionsForwardingView
    {
        #region Fields

        /// <summary>
        /// Contact-type restriction read by FilterContactTypeAnalyzer; None, or any value without a
        /// matching check, leaves types unrestricted.
        /// </summary>
        private ContactListFilter filter;
        private ICollectionView filteredView;
        private string textFilter = string.Empty;

        #endregion Fields

        #region Constructors

        public SystemFunctionsForwardingView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public string TextFilter
        {
            get { return textFilter; }
            set
            {
                textFilter = value;
                filteredView?.Refresh();
            }
        }

        #endregion Properties

        #region Methods


        private void FilterContacts(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // A sender that matches none of the four buttons leaves filter unchanged, but the view
            // is still refreshed.
            if (sender.Equals(AllFilterButton))
            {
                filter = ContactListFilter.None;
            }
            else if (sender.Equals(InternalFilterButton))
            {
                filter = ContactListFilter.Internal;
            }
            else if (sender.Equals(ConciergeFilterButton))
            {
                filter = ContactListFilter.Concierges;
            }
            else if (sender.Equals(GroupFilterButton))
            {
                filter = ContactListFilter.Group;
            }
            
            filteredView?.Refresh();
        }


        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Done before TextFilter is set so that its Refresh reaches a view that already has
            // the predicate.
            VerifyFilteredView();

            TextFilter = textBox.Text;
        }

        /// <summary>
        /// Keeps a RedirectionViewModel only if its ContactType equals the type selected by filter
        /// and its Label contains textFilter, ignoring case. For example, with filter set to
        /// Concierges, a Group item is rejected before its label is checked.
        /// </summary>
        private bool FilterContactTypeAnalyzer(object item)
        {
            var redirection = item as RedirectionViewModel;
            if (redirection == null)
            {
                return false;
            }

            if (filter.Equals(ContactListFilter.Internal))
            {
                if (!redirection.ContactType.Equals(ContactType.Internal))
                {
                    return false;
                }
            }

            if (filter.Equals(ContactListFilter.Extern))
            {
                if (!redirection.ContactType.Equals(ContactType.Extern))
                {
                    return false;
                }
            }

            if (filter.Equals(ContactListFilter.Concierges))
            {
                if (!redirection.ContactType.Equals(ContactType.Concierge))
                {
                    return false;
                }
            }

            if (filter.Equals(ContactListFilter.Doors))
            {
                if (!redirection.ContactType.Equals(ContactType.Door))
                {
                    return false;
                }
            }

            if (filter.Equals(ContactListFilter.Group))
            {
                if (!redirection.ContactType.Equals(ContactType.Group))
                {
                    return false;
                }
            }


            return redirection.Label.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }


        /// <summary>
        /// Attaches the predicate at most once; while the resource's View is null, nothing is
        /// stored and later calls try again.
        /// </summary>
        private void VerifyFilteredView()
        {
            if (filteredView != null)
            {
                return;
            }
            var viewSource = FindResource("RedirectionListDataView") as CollectionViewSource;
            if (viewSource?.View == null)
            {
                return;
            }

            filteredView = viewSource.View;
            filteredView.Filter = FilterContactTypeAnalyzer;
        }

        #endregion Methods
    }
}
