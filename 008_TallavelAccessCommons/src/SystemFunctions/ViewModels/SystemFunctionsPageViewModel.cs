using System.Linq;
using System.Windows.Input;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.SystemFunctions.ViewModels
{
    /// <summary>
    /// The system functions super-page view model.
    /// </summary>
    public class SystemFunctionsPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemFunctionsPageViewModel" /> class.
        /// </summary>
        public SystemFunctionsPageViewModel()
        {
            SelectViewModelCommand = new RelayCommand(OnSelectViewModel);
        }

        /// <inheritdoc />
        public override string DisplayName => "SystemFunctionsPageViewModel";

        /// <summary>
        /// Gets the command, that navigates to an other view model within this
        /// super-page-view model.
        /// </summary>
        public ICommand SelectViewModelCommand { get; }

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            // Reopening restores the previously chosen sub-page. On the first open the first page
            // is picked, so Pages must hold at least one entry.
            base.PageWillBeOpened();
            if (SelectedPage != null)
            {
                SelectedPage.IsCurrentPage = true;
                SelectedPage.PageWillBeOpened();
            }
            else
            {
                SelectedPage = Pages[0];
            }

            SelectedPage.SuperPageWillBeOpened();
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();
            // Every sub-page is closed, not just the selected one. The copy guards against Pages
            // changing during the loop.
            foreach (var page in Pages.ToArray())
            {
                page.PageWillBeClosed();
            }
        }

        /// <inheritdoc />
        public override bool IsValid()
        {
            return true;
        }

        private void OnSelectViewModel(object sender)
        {
            // The parameter is an index as text, so "2" selects the third page. Text that isn't a
            // number is ignored, and the index must lie within Pages.
            if (!int.TryParse(sender.ToString(), out var index))
            {
                return;
            }

            SelectedPage = Pages[index];
        }
    }
}
