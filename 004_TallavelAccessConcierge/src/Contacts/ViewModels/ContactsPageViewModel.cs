/*
 * Hosts the contacts page and switches between its two sub-pages, the overview list and the edit
 * form, through SelectedContactsModeViewModel. That property's setter closes the old sub-page and
 * opens the new one. An EditContact request from the overview loads the contact into the edit form
 * and, if SetContactData accepts it, switches to the form. A RequestClose from the form switches
 * back to the overview. Each opening of the page copies the favorites setting to the overview.
 */
using System;
using System.Linq;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.TallavelEventArgs;

namespace Tallavel.Access.Concierge.Contacts.ViewModels
{
    /// <summary>
    ///     Class defines ContactsPageViewModel.
    /// </summary>
    public class ContactsPageViewModel : PageViewModelBase
    {
        private readonly ContactsOverviewModeViewModel contactsOverviewModeViewModel;

        private readonly ContactsEditModeViewModel contactsEditModeViewModel;

        private readonly ISettingsHandler settingsHandler;

        public ContactsPageViewModel(IAscViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            if (viewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(viewModelFactory));
            }

            settingsHandler = businessHandlerFactory.CreateSettingsHandler();

            contactsOverviewModeViewModel = viewModelFactory.CreateContactsOverviewModeViewModel();
            contactsOverviewModeViewModel.EditContact += ContactsOverviewModeViewModel_EditContact;

            contactsEditModeViewModel = viewModelFactory.CreateContactsEditModeViewModel();
            // Only the edit form's RequestClose is subscribed. OnSubpageRequestClose uses the
            // sender to decide which way to switch.
            contactsEditModeViewModel.RequestClose += OnSubpageRequestClose;
        }

        private PageViewModelBase selectedContactsModeViewModel;

        /// <summary>
        /// Gets or sets the currently selected contacts mode view model.
        /// </summary>
        /// <value>
        /// The selected contacts mode view model.
        /// </value>
        public PageViewModelBase SelectedContactsModeViewModel
        {
            get => selectedContactsModeViewModel;
            set
            {
                // Assigning the current sub-page again does nothing, so it is not closed and
                // reopened.
                if (ReferenceEquals(selectedContactsModeViewModel, value))
                {
                    return;
                }

                selectedContactsModeViewModel?.PageWillBeClosed();
                selectedContactsModeViewModel = value;
                selectedContactsModeViewModel?.PageWillBeOpened();

                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override string DisplayName => "ContactsPageViewModel";

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            // Read on every opening, so a change to EnableFavorites takes effect the next time the
            // page opens.
            var showFavorites = settingsHandler.ApplicationSettings.EnableFavorites;

            contactsOverviewModeViewModel.EnableFavorites = showFavorites;

            // The first opening selects the overview, and the setter opens it. When the overview
            // is already selected the setter would do nothing, so its open hook is called
            // directly. If the edit form is selected, it is left as it is.
            if (selectedContactsModeViewModel == null)
            {
                SelectedContactsModeViewModel = contactsOverviewModeViewModel;
            }
            else if (ReferenceEquals(selectedContactsModeViewModel, contactsOverviewModeViewModel))
            {
                contactsOverviewModeViewModel.SuperPageWillBeOpened();
            }

            base.PageWillBeOpened();
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            // Only the overview gets a close call here; an open edit form is not notified.
            if (ReferenceEquals(selectedContactsModeViewModel, contactsOverviewModeViewModel))
            {
                contactsOverviewModeViewModel.SuperPageWillBeClosed();
            }

            base.PageWillBeClosed();
        }

        /// <inheritdoc />
        public override bool IsValid()
        {
            return true;
        }

        private void ContactsOverviewModeViewModel_EditContact(object sender, EditEventArgs<ContactViewModel> e)
        {
            // Check sender, either standalone call or from this
            if (!ReferenceEquals(sender, contactsOverviewModeViewModel) && !ReferenceEquals(sender, this))
            {
                return;
            }

            // The overview is passed on as sender, which OnSubpageRequestClose treats as a request
            // to show the edit form. When SetContactData returns false because the form is already
            // current, nothing changes.
            if (contactsEditModeViewModel.SetContactData(e.EditedItem, e.EditMode))
            {
                OnSubpageRequestClose(sender, EventArgs.Empty);
            }
        }

        private void OnSubpageRequestClose(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Example: the edit form closing switches to the overview, while any other non-null
            // sender, such as the overview or this page, switches to the edit form.
            if (ReferenceEquals(sender, contactsEditModeViewModel))
            {
                SelectedContactsModeViewModel = contactsOverviewModeViewModel;
            }

            else
            {
                SelectedContactsModeViewModel = contactsEditModeViewModel;
            }
        }

    }
}
