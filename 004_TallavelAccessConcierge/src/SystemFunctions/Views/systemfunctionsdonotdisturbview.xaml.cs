/*
 * Filters a do-not-disturb list by a category chosen with filter buttons and by a case-insensitive
 * search on display names. Both event handlers first call VerifyFilteredView. It attaches
 * FilterStatePoints as the predicate of the view behind the StatePointListDataView resource. The
 * handlers then change the shared filter or textFilter field and refresh the view, so every item
 * is tested again. Until that view exists, no predicate is attached and refreshes are skipped.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    /// <summary>
    /// Interaction logic for systemfunctionsdonotdisturbview.xaml
    /// </summary>
    public partial class SystemFunctionsDoNotDisturbView : UserControl
    {
        #region Fields

        /// <summary>
        /// Current category, set only by FilterDoNotDisturbViewModels and read by FilterStatePoints
        /// on each refresh.
        /// </summary>
        private DoNotDisturbFilter filter;
        /// <summary>
        /// View of the StatePointListDataView resource, kept once found; it stays null until
        /// VerifyFilteredView succeeds.
        /// </summary>
        private ICollectionView filteredView;
        private string textFilter = string.Empty;

        #endregion Fields

        #region Constructors

        public SystemFunctionsDoNotDisturbView()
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
                // Each assignment runs the predicate over all items again; the null check skips
                // this while no view is attached.
                filteredView?.Refresh();
            }
        }

        #endregion Properties

        #region Methods

        private void SwitchSearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Called before TextFilter is set so that the setter's Refresh already reaches a view
            // with the predicate attached.
            VerifyFilteredView();

            TextFilter = textBox.Text;
        }

        private void FilterDoNotDisturbViewModels(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // Buttons are matched by reference; a sender that is none of the six named buttons
            // resets the filter to All.
            if (sender.Equals(FavoriteFilterButton))
            {
                filter = DoNotDisturbFilter.Favorites;
            }
            else if (sender.Equals(InternalFilterButton))
            {
                filter = DoNotDisturbFilter.Internal;
            }
            else if (sender.Equals(ConciergeFilterButton))
            {
                filter = DoNotDisturbFilter.Concierge;
            }
            else if (sender.Equals(DoorFilterButton))
            {
                filter = DoNotDisturbFilter.Doors;
            }
            else if (sender.Equals(GroupFilterButton))
            {
                filter = DoNotDisturbFilter.Groups;
            }
            else if (sender.Equals(ActiveFilterButton))
            {
                filter = DoNotDisturbFilter.Active;
            }
            else
            {
                filter = DoNotDisturbFilter.All;
            }
            filteredView?.Refresh();
        }


        private void VerifyFilteredView()
        {
            if (filteredView != null)
            {
                return;
            }
            // If the source or its View is missing, the method returns without storing anything,
            // so the next handler call tries again.
            var viewSource = FindResource("StatePointListDataView") as CollectionViewSource;
            if (viewSource?.View == null)
            {
                return;
            }

            filteredView = viewSource.View;
            filteredView.Filter = FilterStatePoints;
        }

        /// <summary>
        /// Returns true to keep an item. Only one category check can apply, since filter holds a
        /// single value. A surviving item must also contain textFilter in its DisplayName, ignoring
        /// case; for example, searching "lob" keeps "Lobby" because IndexOf returns 0.
        /// </summary>
        private bool FilterStatePoints(object item)
        {
            var doNotDisturbViewModel = item as DoNotDisturbViewModel;
            if (doNotDisturbViewModel == null)
            {
                // Items of any other type are hidden.
                return false;
            }

            //Only include activated items if activated only is set.
            if (filter == DoNotDisturbFilter.Active && !doNotDisturbViewModel.Value)
            {
                return false;
            }

            if (filter == DoNotDisturbFilter.Favorites && !doNotDisturbViewModel.IsFavorite)
            {
                return false;
            }
            if (filter == DoNotDisturbFilter.Concierge && doNotDisturbViewModel.ContactType != ContactType.Concierge)
            {
                return false;
            }
            if (filter == DoNotDisturbFilter.Internal && doNotDisturbViewModel.ContactType != ContactType.Internal)
            {
                return false;
            }
            if (filter == DoNotDisturbFilter.Doors && doNotDisturbViewModel.ContactType != ContactType.Door)
            {
                return false;
            }
            if (filter == DoNotDisturbFilter.Groups && doNotDisturbViewModel.ContactType != ContactType.Group)
            {
                return false;
            }
            return doNotDisturbViewModel.DisplayName.IndexOf(textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        #endregion Methods
    }
}
