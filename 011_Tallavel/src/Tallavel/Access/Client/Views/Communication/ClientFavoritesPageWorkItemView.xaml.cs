/*
 * Filters a mixed favourites list of contacts, away entries and automation entries by kind and by
 * a search over display names, and passes a double-clicked row to the page view model's command.
 * As in the other list views, one predicate is attached lazily to the view of the
 * "FavoriteListDataView" collection source. The search box and the filter buttons attach it if
 * needed and then refresh the view. The predicate reads the current kind and search text from
 * fields, checks each item type against the kinds that apply to it, and hides anything that fits
 * no allowed kind.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Client.Views.Communication
{
    /// <summary>
    /// Interaction logic for ClientFavoritesPageWorkItemView.xaml
    /// </summary>
    public partial class ClientFavoritesPageWorkItemView : UserControl
    {
        #region fields

        /// <summary>
        /// Kind chosen by the last recognised button. FavoritesFilter.None admits every item type;
        /// each other value admits only its own item type, or for automation entries only the
        /// matching automation types.
        /// </summary>
        private FavoritesFilter favoritesFilter_;
        private string textFilter_ = string.Empty;
        /// <summary>
        /// Null until the collection source's view is found; refreshes are skipped until then.
        /// </summary>
        private ICollectionView filteredView_;

        #endregion

        #region properties

        public string TextFilter
        {
            get => textFilter_;
            set
            {
                // Set before the refresh, since the refresh runs ApplyFilter, which reads this
                // field.
                textFilter_ = value;
                filteredView_?.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientFavoritesPageWorkItemView"/> class.<br/>
        /// Constructor
        /// </summary>
        public ClientFavoritesPageWorkItemView()
        {
            InitializeComponent();
        }


        #region UI methods

        /// <summary>
        /// ClickMethod if TextBox changed, this method is calling for refresh Listview
        /// based on Textfilter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (null == textBox)
                return;

            // Attaches the predicate before the setter refreshes, so the first keystroke is
            // already filtered.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        /// <summary>
        /// Find a ContactFilter,return a filterview and into the filterview to <see cref="ApplyFilter(object)"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterFavorites(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // Buttons are compared by reference. An unknown sender keeps the current kind and only
            // triggers a refresh.
            if (sender.Equals(AllFilterButton))
                favoritesFilter_ = FavoritesFilter.None;
            else if (sender.Equals(ContactsFilterButton))
                favoritesFilter_ = FavoritesFilter.VCard;
            else if (sender.Equals(AutomationFilterButton))
                favoritesFilter_ = FavoritesFilter.Automation;
            else if (sender.Equals(DoorLightFilterButton))
                favoritesFilter_ = FavoritesFilter.DoorLight;
            else if (sender.Equals(DoorOpenerFilterButton))
                favoritesFilter_ = FavoritesFilter.DoorOpener;

            filteredView_?.Refresh();
        }

        /// <summary>
        /// Looks up the resource and attaches ApplyFilter only on the first call that succeeds. A
        /// missing resource or View leaves the field null so a later call can retry.
        /// </summary>
        private void VerifyFilteredView()
        {
            if (filteredView_ != null)
                return;

            if (FindResource("FavoriteListDataView") is not CollectionViewSource listSource || listSource.View is null)
                return;

            filteredView_ = listSource.View;
            filteredView_.Filter = ApplyFilter;
        }

        /// <summary>
        /// Analyze items, getting type to filtering,searches the Textfilter in the Type.Diplayname
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool ApplyFilter(object item)
        {
            // Each type block runs the name test only when the current kind allows that type. A
            // type the kind does not allow falls through to the final false.
            if (null == item) return false;

            // A vCard is name-tested under None or VCard; under any other kind it falls through
            // and is hidden.
            if (item is VCardViewModel vcard)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.VCard))
                    return vcard.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0; //name containce zu finden
            }
            
            // Away entries are name-tested only under None or Away.
            if (item is AwayViewModel away)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.Away))
                    return away.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0; //name containce zu finden
            }

            // Three checks, one per automation kind; under None the first check returns at once.
            // Example: with DoorLight chosen, a DoorLightSwitch item fails the DoorOpener check,
            // passes the second and is name-tested, while an Impuls item fails all three and
            // reaches the final false.
            if (item is AutomationViewModel automation)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    (favoritesFilter_.Equals(FavoritesFilter.DoorOpener) &&
                     automation.AutomationType.Equals(AutomationType.DoorOpener)))
                    return automation.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >=
                           0; //name containce zu finden

                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    (favoritesFilter_.Equals(FavoritesFilter.DoorLight) &&
                     automation.AutomationType.Equals(AutomationType.DoorLightSwitch)))
                    return automation.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >=
                           0; //name containce zu finden

                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    (favoritesFilter_.Equals(FavoritesFilter.Automation) &&
                     (automation.AutomationType.Equals(AutomationType.Impuls) ||
                      automation.AutomationType.Equals(AutomationType.Switch))))
                    return automation.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >=
                           0; //name containce zu finden
            }

            // Reached by items of any other type and by items whose type does not fit the chosen
            // kind.
            return false;
            
        }

        /// <summary>
        /// The row's item is taken from the DataContext that the innermost clicked element
        /// inherits. The call is skipped when the view's DataContext is not the favourites page
        /// view model or when its command is null.
        /// </summary>
        private void GridUserFavorites_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The favourite of the clicked row is handed on; a click outside the rows hands on none.
            (DataContext as FavoritesPageWorkItemViewModel)?.RowDoubleClickCommand?.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
        }
        #endregion

    }
}
