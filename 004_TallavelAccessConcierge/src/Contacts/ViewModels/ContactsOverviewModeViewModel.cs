/*
 * Presents the contact list with create, edit and delete actions and reports whether the page is
 * visible. Edit and create open no form themselves. They raise EditContact carrying either
 * SelectedContact with EditMode.Edit or null with EditMode.Create, and the subscriber decides what
 * to show. Delete calls ContactHandler.RemoveContact directly, either from the toolbar command or
 * from a Remove entry added to a row's context menu. Edit, delete and the context entry apply only
 * to external contacts while ContactHandler.IsEditingAllowed is true; create needs only the
 * permission. Opening and closing the page set applicationStateHandler.IsContactPageVisible, and
 * closing also clears callHandler.SelectedContact.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Gu.Localization;
using NLog;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.Commons.Communication.ViewModels;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.TallavelEventArgs;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;

namespace Tallavel.Access.Concierge.Contacts.ViewModels
{
    /// <summary>
    ///     Defines the contract for the contacts view.
    /// </summary>
    public class ContactsOverviewModeViewModel : ContactListViewModel
    {
        private readonly ILogger logger;

        /// <summary>
        /// Told whether the contact page is visible; set in PageWillBeOpened and PageWillBeClosed.
        /// </summary>
        private readonly IApplicationStateHandler applicationStateHandler;

        /// <summary>
        /// Used only to clear its SelectedContact when the page closes.
        /// </summary>
        private readonly BusinessLogic.CallHandling.ICallHandler callHandler;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ContactsOverviewModeViewModel" /> class.
        /// </summary>
        public ContactsOverviewModeViewModel(Func<ILogger> loggerFactory, IBusinessHandlerFactory businessHandlerFactory,
            IApplicationStateHandler applicationStateHandler)
            : base(businessHandlerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            logger = loggerFactory.Invoke();

            this.applicationStateHandler = applicationStateHandler;
            callHandler = businessHandlerFactory.CreateCallHandler();

            // All three commands work on SelectedContact or on nothing. None of the command
            // handlers or predicates reads its parameter.
            EditContactCommand = new RelayCommand(OnEditContact, param => CanEditContact());

            CreateContactCommand = new RelayCommand(OnCreateContact, CanCreateContact);

            DeleteContactCommand = new RelayCommand(OnDeleteContact, CanDeleteContact);
        }

        /// <summary>
        ///     Occurs when [edit contact].
        /// </summary>
        public event EventHandler<EditEventArgs<ContactViewModel>> EditContact;

        /// <summary>
        ///     Gets the on create contact command.
        /// </summary>
        /// <value>
        ///     The on create contact command.
        /// </value>
        public ICommand CreateContactCommand { get; }

        /// <summary>
        ///     Gets the on edit contact command.
        /// </summary>
        /// <value>
        ///     The on edit contact command.
        /// </value>
        public ICommand EditContactCommand { get; }

        /// <summary>
        ///     Gets the on delete contact command.
        /// </summary>
        /// <value>
        ///     The on delete contact command.
        /// </value>
        public ICommand DeleteContactCommand { get; }

        /// <inheritdoc />
        public override void SuperPageWillBeOpened()
        {
            // Being shown as part of the parent page runs the same steps as being shown directly.
            PageWillBeOpened();
        }

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            applicationStateHandler.IsContactPageVisible = true;
        }

        /// <inheritdoc />
        public override void SuperPageWillBeClosed()
        {
            PageWillBeClosed();
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            // The call handler's selection is cleared before the page is marked hidden and the
            // base close steps run.
            callHandler.SelectedContact = null;

            applicationStateHandler.IsContactPageVisible = false;

            base.PageWillBeClosed();
        }

        protected override void OnContextActionsOpeningExecute(object parameter)
        {
            base.OnContextActionsOpeningExecute(parameter);

            // The parameter is the row the menu opens for. Anything other than a ContactViewModel
            // gets only the base actions.
            var item = parameter as ContactViewModel;

            if (item == null)
            {
                return;
            }

            // Only external contacts get a delete entry, and only while editing is allowed, the same
            // rule CanDeleteContact applies to the toolbar button.
            if (!item.ContactType.Equals(ContactType.Extern) || !ContactHandler.IsEditingAllowed)
            {
                return;
            }

            var label = Translator<UIStrings>.Translate("DeleteContact", Translator.CurrentCulture);

            // Inserted at index 0 so the delete entry comes first. The menu item carries the
            // contact, which ContextMenuExecuteCommandHandler reads back when it runs.
            ContextActions.Insert(0, new TallavelContextMenuItem<ContactViewModel>(ContextAction.Remove, label, new RelayCommand(ContextMenuExecuteCommandHandler), item));
        }

        /// <summary>
        ///     Called when [edit contact].
        /// </summary>
        /// <param name="contactToEdit">The contact to edit.</param>
        /// <param name="editMode">The edit mode.</param>
        protected virtual void OnEditContact(ContactViewModel contactToEdit, EditMode editMode)
        {
            // With no subscriber the request is dropped without any effect.
            EditContact?.Invoke(this, new EditEventArgs<ContactViewModel>(contactToEdit, editMode));
        }

        /// <summary>
        /// The overload used by EditContactCommand. It ignores its parameter and edits
        /// SelectedContact.
        /// </summary>
        private void OnEditContact(object parameter)
        {
            if (SelectedContact == null)
            {
                logger.Debug("Unable to edit SelectedContact it is NULL");
                return;
            }

            logger.Trace("Editing SelectedContact");

            OnEditContact(SelectedContact, EditMode.Edit);
        }

        private bool CanEditContact()
        {
            if (SelectedContact == null)
            {
                logger.Trace("SelectedContact was empty");
                return false;
            }

            if (!ContactHandler.IsEditingAllowed)
            {
                logger.Trace("Unable to edit contact, editing is not allowed");
                return false;
            }

            logger.Trace("SelectedContact is of type: '{0}'", SelectedContact.ContactType);

            // Example: a selected Internal contact returns false here even when editing is
            // allowed, which disables the edit command.
            return SelectedContact.ContactType == ContactType.Extern;
        }

        private void OnCreateContact(object parameter)
        {
            logger.Trace("Creating SelectedContact");
            // A null contact tells the receiver to build a new one.
            OnEditContact(null, EditMode.Create);
        }

        private bool CanCreateContact(object parameter)
        {
            // Creating a contact needs no selection, only the handler's editing permission.
            if (ContactHandler.IsEditingAllowed)
            {
                return ContactHandler.IsEditingAllowed;
            }

            logger.Trace("Unable to create contact, editing is not allowed");
            return false;
        }

        private void OnDeleteContact(object parameter)
        {
            if (SelectedContact != null)
            {
                logger.Trace(CultureInfo.InvariantCulture, "Trying to remove contact '{0}'", SelectedContact.Key);
                // Removal asks for no confirmation and does not clear SelectedContact here.
                ContactHandler.RemoveContact(SelectedContact);
            }
            else
            {
                logger.Trace("SelectedContact was null");
            }
        }

        private bool CanDeleteContact(object parameter)
        {
            if (SelectedContact == null)
            {
                logger.Trace("SelectedContact was empty");
                return false;
            }

            if (!ContactHandler.IsEditingAllowed)
            {
                logger.Trace("Unable to delete contact, editing is not allowed");
                return false;
            }

            logger.Trace("SelectedContact is of type: '{0}'", SelectedContact.ContactType);
            return SelectedContact.ContactType == ContactType.Extern;
        }

        private void ContextMenuExecuteCommandHandler(object parameter)
        {
            // Acts only when the command parameter is the menu item and its action key is Remove;
            // the contact it carries is then removed.
            if (parameter is TallavelContextMenuItem<ContactViewModel> item)
            {
                if (item.ContextItems.Key == ContextAction.Remove)
                {
                    ContactHandler.RemoveContact(item.Item);
                }
            }
        }
    }
}
