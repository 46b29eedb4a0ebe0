using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using System;

namespace Tallavel.Access.Commons.Journal.ViewModels
{
    /// <summary>The journal page view model.</summary>
    public class JournalPageViewModel : PageViewModelBase
    {

        /// <summary>Initializes a new instance of the <see cref="JournalPageViewModel"/> class.</summary>
        /// <param name="commonViewModelFactory">The common view model factory.</param>
        public JournalPageViewModel(ICommonViewModelFactory commonViewModelFactory)
        {
            if (commonViewModelFactory == null)
            {
                throw new System.ArgumentNullException("commonViewModelFactory");
            }
            
            // The order of Pages is the index used below: 0 is the call journal and 1 is the voice
            // journal.
            this.Pages.Add(commonViewModelFactory.CreateJournalCallModeViewModel());
            this.Pages.Add(commonViewModelFactory.CreateJournalVoiceModeViewModel());

            this.SelectViewModelCommand = new RelayCommand(this.OnSelectViewModel);
        }

        /// <summary>Gets the select view model command.</summary>
        public ICommand SelectViewModelCommand { get; }

        /// <summary>Gets the display name.</summary>
        public override string DisplayName
        {
            get
            {
                return nameof(JournalPageViewModel);
            }
        }

        /// <summary>The is valid.</summary>
        /// <returns>The is valid.</returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Is raised when this page is being opened
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            // On first open the first page is selected. On later opens the previous page stays
            // selected and is marked current again.
            if (this.SelectedPage == null)
            {
                this.SelectedPage = this.Pages[0];
            }
            else
            {
                this.SelectedPage.IsCurrentPage = true;
            }

            // The child page then runs its own open logic, such as the call journal's list sync.
            this.SelectedPage.PageWillBeOpened();
        }

        /// <summary>
        /// Is raised when this page is being closed
        /// </summary>
        public override void PageWillBeClosed()
        {
            // The child page is closed before the base page.
            this.SelectedPage?.PageWillBeClosed();
            this.SelectedPage?.SuperPageWillBeClosed();

            base.PageWillBeClosed();
        }

        /// <summary>The set journal page.</summary>
        /// <param name="shortcutType">Type of the shortcut.</param>
        public void SetJournalPage(ShortcutType shortcutType)
        {
            if (shortcutType != ShortcutType.AbortMessage && shortcutType != ShortcutType.Voice)
            {
                // The numeric value of the ShortcutType is used directly as the index into Pages,
                // so every value that is not excluded must lie within Pages.
                this.SelectedPage = this.Pages[(int)shortcutType];
            }
        }

        /// <summary>The on select view model.</summary>
        /// <param name="sender">The sender.</param>
        private void OnSelectViewModel(object sender)
        {
            // The parameter's text is parsed, so "1" selects the voice journal. Non-numeric text
            // is ignored, and a null parameter throws at ToString.
            if (int.TryParse(sender.ToString(), out var index))
            {
                this.SelectedPage = this.Pages[index];
            }
        }
    }
}
