/*
 * Filters the away list exposed by the StatePointListDataView resource by a category chosen with
 * buttons and by search-box text. Each handler first attaches FilterStatePoints as that view's
 * predicate, then stores its criterion and refreshes, so every refresh applies the current
 * category and text together. Until the first text change or filter click, the view is not taken
 * and refreshes do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ninject;
using Tallavel.Access.Client.ViewModels.SystemFunctions;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;

namespace Tallavel.Access.Client.Views.SystemFunctions
{
  public partial class AwayWorkItemPageView
  {
    private string textFilter_ = string.Empty;
    private DoNotDisturbFilter filter_ = DoNotDisturbFilter.All;
    /// <summary>
    /// Stays null while the resource or its View is missing; the next handler call tries again.
    /// </summary>
    private ICollectionView filteredView_;

    public AwayWorkItemPageView()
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
    
    private void SwitchSearchTextBoxDoNotDisturb_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox searchBox = sender as TextBox;
      
      if (searchBox == null) return;
      
      // The view is attached before the text is set; otherwise the first keystroke's refresh would
      // find no view and the text would not filter.
      VerifyFilteredView();

      TextFilter = searchBox.Text;
    }

    private void FilterAwayViewModels(object sender, RoutedEventArgs e)
    {
      VerifyFilteredView();

      // Any sender other than the four named buttons selects All.
      if(sender.Equals(FavoriteFilterButton))
      {
        filter_ = DoNotDisturbFilter.Favorites;
      }
      else if(sender.Equals(InternalFilterButton))
      {
        filter_ = DoNotDisturbFilter.Internal;
      }
      else if(sender.Equals(GroupFilterButton))
      {
        filter_ = DoNotDisturbFilter.Groups;
      }
      else if(sender.Equals(ActiveFilterButton))
      {
        filter_ = DoNotDisturbFilter.Active;
      }
      else
      {
        filter_ = DoNotDisturbFilter.All;
      }

      filteredView_?.Refresh();
    }

    private void VerifyFilteredView()
    {
      if(filteredView_ != null) return;

      CollectionViewSource collectionsViewSource = FindResource("StatePointListDataView") as CollectionViewSource;
      
      if(collectionsViewSource?.View == null) return;

      filteredView_ = collectionsViewSource.View;
      filteredView_.Filter = FilterStatePoints;
    }

    private bool FilterStatePoints(object item)
    {
      AwayViewModel statePoint = item as AwayViewModel;

      // Items that are not an AwayViewModel are hidden.
      if (statePoint == null)
        return false;

      // An item must pass the chosen category test (none applies under All) and then have a
      // display name that contains the text, ignoring case: "desk" keeps "Sales Desk".
      if (filter_ == DoNotDisturbFilter.Active && statePoint.Value == false)
      {
        return false;
      }

      if (filter_ == DoNotDisturbFilter.Favorites && !statePoint.IsFavorite)
      {
        return false;
      }

      if (filter_ == DoNotDisturbFilter.Internal && statePoint.EntityType != DomainLogic.Handler.VCardHandler.VCardViewModelType.Internal)
      {
        return false;
      }

      if (filter_ == DoNotDisturbFilter.Groups && statePoint.EntityType != DomainLogic.Handler.VCardHandler.VCardViewModelType.Groups)
      {
        return false;
      }

      return statePoint.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    private void DoNotDisturbListing_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // The point of the clicked row is toggled; a click outside the rows hands on none.
      (DataContext as ClientShared.ViewModels.SystemFunctions.AwayWorkItemPageViewModel)?.RowDoubleClickCommand?.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
    }
  }
}
