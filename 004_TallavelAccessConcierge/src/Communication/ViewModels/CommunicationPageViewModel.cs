/*
 * Builds the concierge communication page from the common base page, adding a call area and a
 * camera area that it creates through the view model factory. Opening and closing the page pass
 * the lifecycle calls on to those areas and to the inherited contact and favorite lists. Opening
 * also decides which list is shown, and closing saves that choice to the user settings. The camera
 * area is hidden while the video settings ask to hide home observation. Disposal releases the
 * child view models before the base class.
 */
using System;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.ActiveCallArea.ViewModels;
using Tallavel.Access.Commons.ActiveCameraArea.ViewModels;
using Tallavel.Access.Commons.Communication.ViewModels;

namespace Tallavel.Access.Concierge.Communication.ViewModels
{
    public class CommunicationPageViewModel : CommunicationPageBaseViewModel
    {
        private readonly ActiveCameraAreaViewModel activeCameraArea;

        public CommunicationPageViewModel(ICommonViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory) : base(viewModelFactory, businessHandlerFactory)
        {
            if (viewModelFactory == null)
                throw new ArgumentNullException(nameof(viewModelFactory));

            ActiveCallArea = viewModelFactory.CreateActiveCallAreaViewModel();
            activeCameraArea = viewModelFactory.CreateActiveCameraAreaViewModel();
        }

        public override string DisplayName => nameof(CommunicationPageViewModel);

        public ActiveCallAreaViewModel ActiveCallArea { get; }

        /// <summary>
        /// Returns null while HideHomeObservation is set, so the null-conditional calls in
        /// PageWillBeOpened and PageWillBeClosed skip the camera area. The field still holds the
        /// instance, which is why Dispose uses the field.
        /// </summary>
        public ActiveCameraAreaViewModel ActiveCameraArea
        {
            get
            {
                if (SettingsHandler.VideoSettings.HideHomeObservation)
                    return null;

                return activeCameraArea;
            }
        }

        /// <summary>
        /// Favorites are enabled from the application settings. If ContactListViewModel is null,
        /// the method returns at that point, before the property-change notification, the
        /// subscription update request and the base call.
        /// </summary>
        public override void PageWillBeOpened()
        {
            ActiveCameraArea?.PageWillBeOpened();
            ActiveCallArea?.PageWillBeOpened();
            EnableFavorites = SettingsHandler.ApplicationSettings.EnableFavorites;

            if (SettingsHandler.ApplicationSettings.EnableFavorites)
                FavoriteListViewModel?.PageWillBeOpened();

            if (ContactListViewModel == null)
                return;

            ContactListViewModel.EnableFavorites = EnableFavorites;
            ContactListViewModel.EnableSubscriptions = true;
            ContactListViewModel.PageWillBeOpened();

            // Example: with favorites enabled and StartWithFavorites true, the contact list is
            // hidden and favorites are shown. With favorites disabled, the contact list is always
            // visible.
            if (EnableFavorites)
                IsContactListVisible = !SettingsHandler.UserSettings.StartWithFavorites;
            else
                IsContactListVisible = true;

            OnPropertyChanged(nameof(EnableFavorites));

            SubscriptionHandler.RequestSystemSubscriptionUpdate();
            base.PageWillBeOpened();
        }

        public override void PageWillBeClosed()
        {
            ActiveCameraArea?.PageWillBeClosed();
            ActiveCallArea?.PageWillBeClosed();

            // The visible list is stored only while favorites are enabled. A hidden contact list
            // saves StartWithFavorites as true to the user settings, and PageWillBeOpened reads it
            // back.
            if (EnableFavorites)
            {
                SettingsHandler.UserSettings.StartWithFavorites = !IsContactListVisible;
                SettingsHandler.Save(BusinessLogic.ConfigurationHandling.AvailableSetting.User);
            }

            FavoriteListViewModel?.PageWillBeClosed();
            ContactListViewModel?.PageWillBeClosed();

            base.PageWillBeClosed();
        }

        protected override void Dispose(bool disposing)
        {
            // Child view models are released only on an explicit dispose. The camera field is used
            // here so the camera area is disposed even while the property hides it.
            if (disposing)
            {
                activeCameraArea?.Dispose();
                ActiveCallArea?.Dispose();
                ContactListViewModel?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
