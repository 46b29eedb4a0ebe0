/*
 * Backs the form for creating or editing one contact. SetContactData loads either a new external
 * contact or the given one into workingContactViewModel, then copies its name, number, comment and
 * favorite flag into the bindable properties, which the form edits on their own. IsSavePossible
 * compares those properties against workingContactViewModel, and every edit setter re-raises it.
 * EditCompleteCommand closes the form, running SaveContact first when its parameter asks for it.
 * SaveContact writes the edited values back and passes them to the contact and favorite handlers.
 * SetContactData must run before IsSavePossible, CanUserEditName or the command are used, because
 * they all read workingContactViewModel.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Gu.Localization;
using NLog;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;
using ContactType = Tallavel.Access.BusinessLogic.ContactHandling.ContactType;

namespace Tallavel.Access.Concierge.Contacts.ViewModels
{
    public class ContactsEditModeViewModel : PageViewModelBase
    {
        private readonly ILogger logger;

        private readonly IContactHandler contactHandler;

        private readonly IFavoriteHandler favoriteHandler;

        /// <summary>
        /// Set by SetContactData and read by IsCreationMode and SaveContact to choose between
        /// adding a contact and updating one.
        /// </summary>
        private EditMode editMode;

        private readonly AppCommons appCommons;

        private readonly ISessionHandler sessionHandler;

        /// <summary>
        /// Holds either a newly built external contact or the instance passed to SetContactData. In
        /// the second case SaveContact changes that same instance directly.
        /// </summary>
        private ContactViewModel workingContactViewModel;

        public ContactsEditModeViewModel(Func<ILogger> loggerFactory, IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            logger = loggerFactory.Invoke();

            // The handlers are created once here and reused for every later save.
            contactHandler = businessHandlerFactory.CreateContactHandler();
            favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            EditCompleteCommand = new RelayCommand(OnEditContactCompleted);
            this.appCommons = appCommons;
            sessionHandler = businessHandlerFactory.CreateSessionHandler();
        }

        /// <inheritdoc />
        public override string DisplayName => "ContactsEditModeViewModel";

        private string contactHeadlineText;

        /// <summary>
        /// Gets the contact headline text.
        /// </summary>
        /// <value>
        /// The contact headline text.
        /// </value>
        public string ContactHeadlineText
        {
            get => contactHeadlineText;
            private set
            {
                if (String.Equals(contactHeadlineText, value, StringComparison.Ordinal))
                {
                    return;
                }

                contactHeadlineText = value;
                
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is save possible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is save possible; otherwise, <c>false</c>.
        /// </value>
        public bool IsSavePossible =>   !string.IsNullOrEmpty(ContactDisplayName)
                                     && !string.IsNullOrEmpty(PhoneNumber) 
                                     && (workingContactViewModel.IsFavorite != IsFavoriteContact ||
                                         workingContactViewModel.DisplayName != ContactDisplayName ||    
                                         workingContactViewModel.CallNumber != PhoneNumber ||    
                                         workingContactViewModel.Comment != Note); 

        /// <summary>
        /// Gets a value indicating whether [can user edit name].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can user edit name]; otherwise, <c>false</c>.
        /// </value>
        public bool CanUserEditName =>
            workingContactViewModel.ContactType.Equals(ContactType.Extern);

        /// <summary>
        /// Gets the on edit contact completed command.
        /// </summary>
        /// <value>
        /// The on edit contact completed command.
        /// </value>
        public ICommand EditCompleteCommand { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is creation mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is creation mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsCreationMode => editMode.Equals(EditMode.Create);

        /// <summary>
        /// Copied from appCommons.EnableFavorites on each SetContactData call.
        /// </summary>
        private bool areFavoritesEnabled;

        /// <summary>
        /// Gets a value indicating whether [favorites enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [favorites enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool AreFavoritesEnabled
        {
            get => areFavoritesEnabled;
            set
            {
                if (areFavoritesEnabled == value)
                {
                    return;
                }

                areFavoritesEnabled = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Edit buffers for the form. Each setter also raises IsSavePossible, because that value
        /// depends on all four. Example: when editing Ann with number 123, typing a new note makes
        /// IsSavePossible true, and clearing the name makes it false again whatever else changed.
        /// </summary>
        private string contactDisplayName;
        private string phoneNumber;
        private string note;
        private bool isFavoriteContact;

        /// <summary>
        /// Gets or sets the name of the contact.
        /// </summary>
        /// <value>
        /// The name of the contact.
        /// </value>
        public string ContactDisplayName
        {
            get => contactDisplayName;
            set
            {
                if (String.Equals(contactDisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                contactDisplayName = value;
                
                OnPropertyChanged();
                OnPropertyChanged("IsSavePossible");
            }
        }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>
        /// The phone number.
        /// </value>
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (String.Equals(phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                phoneNumber = value;
                
                OnPropertyChanged();
                OnPropertyChanged("IsSavePossible");
            }
        }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>
        /// The note.
        /// </value>
        public string Note
        {
            get => note;
            set
            {
                if (String.Equals(note, value, StringComparison.Ordinal))
                {
                    return;
                }

                note = value;
                
                OnPropertyChanged();
                OnPropertyChanged("IsSavePossible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite contact.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is favorite contact; otherwise, <c>false</c>.
        /// </value>
        public bool IsFavoriteContact
        {
            get => isFavoriteContact;
            set
            {
                if (isFavoriteContact == value)
                {
                    return;
                }

                isFavoriteContact = value;
                
                OnPropertyChanged();
                OnPropertyChanged("IsSavePossible");
            }
        }

        /// <summary>
        /// The page always reports itself as valid. Saving is checked separately through
        /// IsSavePossible.
        /// </summary>
        public override bool IsValid() => true;

        public bool SetContactData(ContactViewModel contactToBeEdited, EditMode mode)
        {
            // While the edit page is already shown, its data is not replaced. The false result
            // tells the caller not to switch pages.
            if (IsCurrentPage)
            {
                return false;
            }

            editMode = mode;

            // A null contact also takes this branch, so a new contact is built in that case too.
            if (mode == EditMode.Create || contactToBeEdited == null)
            {
                ContactHeadlineText = Translator<UIStrings>.Translate("CreateNewParticipant", Translator.CurrentCulture);

                logger.Info("Creating new external contact.");
                // A new contact is always external, starts offline with empty text fields, gets a
                // random GUID as Uid and belongs to the master session's system.
                workingContactViewModel = new ContactViewModel
                                          {
                                              ContactType = ContactType.Extern,
                                              Uid = Guid.NewGuid().ToString(),
                                              Status = ContactStatus.Offline,
                                              Comment = string.Empty,
                                              CallNumber = string.Empty,
                                              DisplayName = string.Empty,
                                              SystemId = sessionHandler.MasterSession.Id
                                          };

                workingContactViewModel.GenerateAddresses();
            }
            else
            {
                // Example: editing Ann gives the translated EditParticipant text followed by "
                // (Ann)".
                ContactHeadlineText = Translator<UIStrings>.Translate("EditParticipant", Translator.CurrentCulture) + " (" + contactToBeEdited.DisplayName + ")";

                logger.Info("Modifying contact '{0}' [{1}]", contactToBeEdited.DisplayName, contactToBeEdited.Uid);
                // The caller's instance becomes the working copy itself. Nothing is written to it
                // until SaveContact runs.
                workingContactViewModel = contactToBeEdited;
            }

            // workingContactViewModel is already set at this point, so the IsSavePossible
            // notifications raised by these setters compare against the right contact. In create
            // mode the buffers start empty. IsSavePossible becomes true once both a name and a
            // number are typed, because the typed name then differs from the empty DisplayName.
            ContactDisplayName = workingContactViewModel.DisplayName;
            PhoneNumber = workingContactViewModel.CallNumber;
            Note = workingContactViewModel.Comment;
            IsFavoriteContact = workingContactViewModel.IsFavorite;
            // These two are computed properties without setters, so their change must be announced
            // here after editMode and workingContactViewModel have changed.
            OnPropertyChanged("IsCreationMode");
            OnPropertyChanged("CanUserEditName");

            AreFavoritesEnabled = appCommons.EnableFavorites;

            return true;
        }

        private void OnEditContactCompleted(object parameter)
        {
            // Expects a string such as "True" or "False" from the view. Any other parameter type,
            // null or an empty string leaves the form open and does nothing.
            if (!(parameter is string executeParam) || string.IsNullOrEmpty(executeParam))
            {
                return;
            }

            // Convert.ToBoolean accepts "True" or "False" in any letter case.
            var executeSave = Convert.ToBoolean(executeParam, CultureInfo.GetCultureInfo("en"));

            var success = true;

            if (executeSave)
            {
                success = SaveContact();
            }

            // A failed save keeps the form open so the user can finish the missing fields.
            if (!success)
            {
                return;
            }

            // Close subpage
            CloseCommand.Execute(this);
        }

        private bool SaveContact()
        {
            // The command has no can-execute predicate, so this check is what stops incomplete or
            // unchanged data from being saved.
            if (!IsSavePossible)
            {
                logger.Debug("Unable to save, necessary fields not filled.");
                return false;
            }

            // Set user defined name
            workingContactViewModel.DisplayName = ContactDisplayName;
            // Name and comment are written back in both modes. The number and the favorite flag
            // are handled per mode below, because edit mode needs their old values for comparison.
            workingContactViewModel.Comment = Note;

            // In create mode the contact is added first and only then registered as a favorite
            // under its Key.
            if (editMode == EditMode.Create)
            {
                workingContactViewModel.CallNumber = PhoneNumber;

                // Set user defined favorite state
                workingContactViewModel.IsFavorite = IsFavoriteContact;

                logger.Info("CreationMode: adding new contact, or trying to");
                contactHandler.AddContact(workingContactViewModel);

                if (IsFavoriteContact)
                {
                    favoriteHandler.AddFavorite(workingContactViewModel.Key, FavoriteItemType.Contact);
                }
            }
            else
            {
                // In edit mode the comparisons below read the old IsFavorite and CallNumber
                // values, so they must run before those fields are overwritten further down.
                logger.Info("EditMode: updating exiting contact, or die trying");

                // Change favorite state
                if (workingContactViewModel.IsFavorite != IsFavoriteContact)
                {
                    logger.Trace($"Handling different IsFavorite states, current/target '{IsFavoriteContact}'");

                    // The favorite entry is added or removed to match the new target state.
                    if (IsFavoriteContact)
                    {
                        favoriteHandler.AddFavorite(workingContactViewModel.Key, FavoriteItemType.Contact);
                    }
                    else
                    {
                        favoriteHandler.RemoveFavorite(workingContactViewModel.Key);
                    }
                }

                // Verify phone number changes
                if (workingContactViewModel.CallNumber != PhoneNumber)
                {
                    // When the number changes, the contact is removed from the handler before
                    // UpdateContact is called with the new number.
                    logger.Trace("Handling phone numbers, current/target '" + PhoneNumber + "'");

                    contactHandler.RemoveContact(workingContactViewModel);
                }

                logger.Info("EditMode: updating exiting contact, or die trying");

                // Assigned only after the comparisons above. The whole contact is then passed to
                // UpdateContact.
                workingContactViewModel.CallNumber = PhoneNumber;
                workingContactViewModel.IsFavorite = IsFavoriteContact;
                contactHandler.UpdateContact(workingContactViewModel);

            }

            return true;
        }
    }
}
