/*
 * Hosts one switching-functions workplace page made by the factory and lets the view change the
 * selected page by index through a command. Opening the page selects and notifies the first page
 * only while nothing is selected. Closing notifies the selected page before the base close logic
 * runs.
 */
using System;
using System.Windows.Input;

using Tallavel.Access.Commons;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.SwitchingFunctions.ViewModels
{
    public class SwitchingFunctionsPageViewModel : PageViewModelBase
    {
        #region runtime

        /// <param name="commonViewModelFactory"></param>
        public SwitchingFunctionsPageViewModel(ICommonViewModelFactory commonViewModelFactory)
        {
            // The factory is required because the only entry in Pages comes from it.
            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException("commonViewModelFactory");
            }

            Pages.Add(commonViewModelFactory.CreateSwitchingFunctionsWorkplaceViewModel());

            SelectViewModelCommand = new RelayCommand(OnSelectViewModel);
        }

        #endregion //runtime

        #region properties

        public override string DisplayName { get { return "SwitchingFunctionsPageViewModel"; } }

        public ICommand SelectViewModelCommand { get; }

        #endregion //properties

        #region rootmodel

        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();
            if (SelectedPage != null)
            {
                return;
            }

            // Only runs on an open where nothing is selected yet. Later opens keep the current
            // selection and do not call SuperPageWillBeOpened again.
            SelectedPage = Pages[0];
            (SelectedPage as SwitchingFunctionsWorkplaceViewModel)?.SuperPageWillBeOpened();
        }

        /// <inheritdoc />
        public override bool IsValid()
        {
            return true;
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            // The child page is told first, so it closes while the base page state is still in
            // place.
            SelectedPage?.SuperPageWillBeClosed();
            base.PageWillBeClosed();
        }

        #endregion //rootmodel

        #region private

        private void OnSelectViewModel(object sender)
        {
            int targetIndex;
            // The command parameter is read as text. For example, "0" selects Pages[0], while
            // "abc" fails to parse and leaves the selection unchanged.
            if (!int.TryParse(sender.ToString(), out targetIndex))
            {
                return;
            }

            SelectedPage = Pages[targetIndex];
        }

        #endregion //private
    }
}
