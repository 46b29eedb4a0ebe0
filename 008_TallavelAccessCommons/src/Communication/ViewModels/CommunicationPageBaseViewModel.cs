using System;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.Favorites.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;

namespace Tallavel.Access.Commons.Communication.ViewModels
{
    /// <summary>
    /// Base of the communication pages of the programs. It holds the contact list and the favorite
    /// list shown side by side on the page, and the settings and subscription handlers the pages
    /// read from. The derived pages add their call and camera areas and decide when the two lists
    /// are opened and closed.
    /// </summary>
    public abstract class CommunicationPageBaseViewModel : PageViewModelBase
    {
        private bool isContactListVisible;

        protected CommunicationPageBaseViewModel(ICommonViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory)
        {
            if (viewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(viewModelFactory));
            }

            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.SettingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.SubscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();

            this.ContactListViewModel = viewModelFactory.CreateContactListViewModel();
            this.FavoriteListViewModel = viewModelFactory.CreateFavoriteListViewModel();
        }

        public ContactListViewModel ContactListViewModel { get; }

        public FavoriteListViewModel FavoriteListViewModel { get; }

        /// <summary>
        /// Taken from the application settings by the derived page when it opens; the page raises
        /// the change itself once the contact list has been told.
        /// </summary>
        public bool EnableFavorites { get; protected set; }

        /// <summary>
        /// True while the contact list is shown, false while the favorites are shown.
        /// </summary>
        public bool IsContactListVisible
        {
            get => this.isContactListVisible;
            set
            {
                if (this.isContactListVisible == value)
                {
                    return;
                }

                this.isContactListVisible = value;
                this.OnPropertyChanged(nameof(this.IsContactListVisible));
            }
        }

        protected ISettingsHandler SettingsHandler { get; }

        protected ISubscriptionHandler SubscriptionHandler { get; }

        public override bool IsValid()
        {
            // The page has no input of its own.
            return true;
        }

        /// <summary>
        /// Disposes the favorite list; the derived page disposes the contact list together with
        /// its own areas.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FavoriteListViewModel?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
