/*
 * Code-behind for the image memory list: a button toggles selection of all images, and each
 * selection change hands the selected items to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Ninject;
using Tallavel.Access.Client.ViewModels.Video;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Client.Views.Video
{
  public partial class ImageMemoryPageWorkItemView
  {
    public ImageMemoryPageWorkItemView()
    {
      InitializeComponent();
    }

    private void ButtonSelectAllImages_OnClick(object sender, RoutedEventArgs e)
    {
      int rows = CaptureList.Items.Count;
      int selectedRows = CaptureList.SelectedItems.Count;

      // Toggle: with 5 rows and 5 selected, the selection is cleared; with 3 selected, all are
      // selected. An empty list counts as fully selected.
      if (rows.Equals(selectedRows))
      {
        CaptureList.UnselectAll();
      }
      else
      {
        CaptureList.SelectAll();
      }
    }

    private void CaptureList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Delete acts on this list of the selected images; setting it refreshes the buttons' states.
      if (DataContext is ClientShared.ViewModels.Video.ImageMemoryPageWorkItemViewModel viewModel)
        viewModel.SelectedImageMemoryViewModelList = CaptureList.SelectedItems;
    }
  }
}
