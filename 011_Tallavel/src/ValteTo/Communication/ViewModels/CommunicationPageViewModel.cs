/*
 * Prepares the contact and favorite lists each time the page opens, and remembers on close which
 * of them was showing. Opening reads the favorites switch from the application settings and passes
 * it to the contact list. It then picks the visible list and asks for a system subscription update
 * before the base hook runs. Closing writes the visible list back to the user settings and saves
 * them.
 */
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Communication.ViewModels;

namespace ValteTo.Communication.ViewModels
{
    /// <summary>
    /// Communication page of the softphone: the contact list and the favorites. The active call
    /// area is not part of this page; the content page shows it beside every page.
    /// </summary>
    public class CommunicationPageViewModel : CommunicationPageBaseViewModel
    {
        public CommunicationPageViewModel(ICommonViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory)
            : base(viewModelFactory, businessHandlerFactory)
        {
        }

        public override string DisplayName => nameof(CommunicationPageViewModel);

        public override void PageWillBeOpened()
        {
            this.EnableFavorites = this.SettingsHandler.ApplicationSettings.EnableFavorites;

            if (this.EnableFavorites)
            {
                this.FavoriteListViewModel?.PageWillBeOpened();
            }

            this.ContactListViewModel.EnableFavorites = this.EnableFavorites;
            this.ContactListViewModel.EnableSubscriptions = true;
            this.ContactListViewModel.PageWillBeOpened();

            // Example: with favorites off the contact list shows whatever the user setting says;
            // with favorites on and StartWithFavorites true the favorites show.
            this.IsContactListVisible = !this.EnableFavorites || !this.SettingsHandler.UserSettings.StartWithFavorites;

            this.OnPropertyChanged(nameof(this.EnableFavorites));

            this.SubscriptionHandler.RequestSystemSubscriptionUpdate();
            base.PageWillBeOpened();
        }

        public override void PageWillBeClosed()
        {
            if (this.EnableFavorites)
            {
                // Closing on the favorites stores true, so the next opening starts there again;
                // with favorites off the stored choice is left unchanged.
                this.SettingsHandler.UserSettings.StartWithFavorites = !this.IsContactListVisible;
                this.SettingsHandler.Save(AvailableSetting.User);
            }

            this.FavoriteListViewModel?.PageWillBeClosed();
            this.ContactListViewModel.PageWillBeClosed();

            base.PageWillBeClosed();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ContactListViewModel.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
