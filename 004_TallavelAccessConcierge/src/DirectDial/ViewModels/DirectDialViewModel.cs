/*
 * Backs the direct dial input and command, linking typed text to the call handler. Setting
 * EnteredPhoneNumber pushes the number and a matching selection type into the call handler, then
 * asks the shared communication helper to refresh the service panel. DirectDialCommand is enabled
 * only when the call handler allows a call, checked against a matching known contact when there is
 * one. Call list updates are marshalled onto the UI dispatcher, and the entered number is cleared
 * once a call for it is added or updated. Dispose removes the call list subscription made in the
 * constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Commons.Other;

namespace Tallavel.Access.Concierge.DirectDial.ViewModels
{
    public sealed class DirectDialViewModel : NotificationBase, IDisposable
    {
        private readonly ICallHandler callHandler;
        private readonly IContactHandler contactHandler;

        /// <summary>
        /// Captured from Application.Current when the instance is built, so an application must
        /// exist at that point; later call list events are marshalled to this dispatcher.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
        private readonly ViewModelCommunicationHelper viewModelCommunicationHelper;

        private bool disposed;
        private string enteredPhoneNumber;
        public DirectDialViewModel(IBusinessHandlerFactory businessHandlerFactory, ViewModelCommunicationHelper communicationHelper)
        {
            if (businessHandlerFactory == null)
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            callHandler = businessHandlerFactory.CreateCallHandler();
            // Balanced by the unsubscribe in Dispose(bool).
            callHandler.CallListUpdated += CallHandler_CallListUpdated;
            contactHandler = businessHandlerFactory.CreateContactHandler();
            viewModelCommunicationHelper = communicationHelper;
            // The command's CanExecute is CanUseDirectDialExecute, so the UI enables it only when
            // a number is entered and a call is allowed.
            DirectDialCommand = new RelayCommand(OnDirectDialExecute, CanUseDirectDialExecute);
        }

        public ICommand DirectDialCommand { get; }

        public string EnteredPhoneNumber
        {
            get => enteredPhoneNumber;
            set
            {
                // An ordinal compare makes setting the same text a no-op, so neither the call
                // handler nor the service panel is touched.
                if (string.Equals(enteredPhoneNumber, value, StringComparison.Ordinal))
                    return;
                enteredPhoneNumber = value;
                OnPropertyChanged(nameof(EnteredPhoneNumber));
                // Null and empty input both reset the selection to None and store an empty string,
                // never null, as the dial number.
                if (string.IsNullOrEmpty(value))
                {
                    callHandler.CurrentSelectionType = SelectionType.None;
                    callHandler.DirectDialNumber = string.Empty;
                }
                else
                {
                    callHandler.CurrentSelectionType = SelectionType.DirectDial;
                    callHandler.DirectDialNumber = value;
                }

                viewModelCommunicationHelper.OnServicePanelRefreshRequested();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool CanUseDirectDialExecute(object parameter)
        {
            if (string.IsNullOrEmpty(EnteredPhoneNumber))
                return false;
            // Matching is current-culture and case-insensitive; if several contacts share the
            // number, the first one found decides.
            var contact = contactHandler.CurrentContacts.FirstOrDefault(cvm => cvm.CallNumber.Equals(EnteredPhoneNumber, StringComparison.CurrentCultureIgnoreCase));
            // A matched contact is checked with the contact overload of CanCall; an unknown number
            // falls back to the parameterless check.
            return contact != null ? callHandler.CanCall(contact) : callHandler.CanCall();
        }

        private void OnDirectDialExecute(object parameter)
        {
            // Execute can be invoked directly, without the UI consulting CanExecute, so the
            // condition is checked again here.
            if (!CanUseDirectDialExecute(parameter))
                return;

            callHandler.DirectDialNumber = EnteredPhoneNumber;
            callHandler.DirectDial();
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the handler is removed at most once.
            if (disposed)
                return;
            if (disposing)
                callHandler.CallListUpdated -= CallHandler_CallListUpdated;

            disposed = true;
        }

        private void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            if (dispatcher.CheckAccess())
            {
                // Only added or updated calls whose number matches the entered text clear the
                // input; removals and other numbers leave it as is.
                if ((e.Update == CallListUpdate.Added ||
                     e.Update == CallListUpdate.Updated) &&
                    e.CallViewModel.CallNumber.Equals(enteredPhoneNumber, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Writes the backing field rather than the property, so the call handler's
                    // selection and dial number stay as they were and no service panel refresh is
                    // requested; only the binding is told to update.
                    enteredPhoneNumber = null;
                    OnPropertyChanged(nameof(EnteredPhoneNumber));
                    Keyboard.ClearFocus();
                }
            }
            else
            {
                // Off the UI thread, the same handler is queued asynchronously on the dispatcher,
                // where CheckAccess then succeeds.
                dispatcher.BeginInvoke(new EventHandler<CallListUpdatedEventArgs>(CallHandler_CallListUpdated), sender, e);
            }
        }
    }
}
