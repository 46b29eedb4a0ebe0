using System;
using System.Globalization;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.Settings.ViewModels
{
    /// <summary>
    /// Page View Model for the Settings
    /// </summary>
    public class SettingsPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class.
        /// </summary>
        /// <param name="commonViewModelFactory">The common view model factory.</param>
        /// <exception cref="ArgumentNullException"><paramref name="commonViewModelFactory"/> is <see langword="null" />.</exception>
        public SettingsPageViewModel(ICommonViewModelFactory commonViewModelFactory)
        {
            // The factory is required because every child page comes from it.
            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException("commonViewModelFactory");
            }

            // create each page and save it in the page list
            Pages.Add(commonViewModelFactory.CreateSettingsGeneralViewModel());
            // The order of Pages defines the index that SelectViewModelCommand expects: 0 general,
            // 1 video, 2 ringtone, 3 telephony. Index 0 is also the default page.
            Pages.Add(commonViewModelFactory.CreateSettingsVideoViewModel());
            Pages.Add(commonViewModelFactory.CreateSettingsRingtoneViewModel());
            Pages.Add(commonViewModelFactory.CreateSettingsTelephonyViewModel());

            SelectViewModelCommand = new RelayCommand(OnSelectViewModel);
        }

        /// <summary>
        /// Gets the localization dictionary.
        /// </summary>
        /// <value>
        /// The localization dictionary.
        /// </value>
        public static CultureInfo LocalizeDictionary
        {
            get
            {
                return Translator.CurrentCulture;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName
        {
            get { return "SettingsPageViewModel"; }
        }

        /// <summary>
        /// Gets the select view model command.
        /// </summary>
        /// <value>
        /// The select view model command.
        /// </value>
        public ICommand SelectViewModelCommand { get; }

        /// <summary>
        /// Pages the will be opened.
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            // Only the first open selects the general page. Later opens keep whichever page was
            // selected last.
            if (null == this.SelectedPage)
            {
                SelectedPage = Pages[0];
            }

            // Only the selected child is opened and closed. A child that is not selected never
            // loads or saves its settings here.
            SelectedPage.PageWillBeOpened();
        }

        /// <summary>
        /// Pages the will be closed.
        /// </summary>
        public override void PageWillBeClosed()
        {
            // The child is closed before the container, so the child's save runs first.
            SelectedPage.PageWillBeClosed();

            base.PageWillBeClosed();
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Called when [select view model].
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void OnSelectViewModel(object sender)
        {
            int index;

            // The command parameter is parsed from text, for example "2". A non-numeric parameter
            // is ignored.
            if (!int.TryParse(sender.ToString(), out index))
            {
                return;
            }

            SelectedPage = Pages[index];
        }
    }
}
