/*
 * Holds the application's shared UI state as change-notifying flags and passes navigation and
 * selection requests on to whichever views subscribe. Each request method only raises its matching
 * event, wrapping its argument in an event-args object, so this class takes no action itself. Each
 * flag setter raises PropertyChanged only when the value actually changes, and IsSettingsVisible
 * also raises SettingsVisibleChanged. The call handler given to the constructor drives automatic
 * showing and minimizing. When its call list reaches one call on an add, the show event fires, and
 * when it drops to zero on a remove, the minimize event fires.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.ControlLibrary.Other;

namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Event handlers run synchronously on whichever thread calls the raising method. For the
    /// automatic show and minimize, that is the thread on which the call handler raises
    /// CallListUpdated.
    /// </summary>
    internal class ApplicationStateHandler : IApplicationStateHandler, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when a shortcut is selected by user and should be handled</summary>
        public event EventHandler<TShortcutAllItemsSelectedEventArgs> ShortcutAllItemsSelectedEvent;

        public event EventHandler<TShortcutItemSelectedEventArgs> ShortcutItemSelectedEvent;

        public event EventHandler<ResolveEditContactEventArgs> ResolveEditContactEvent;

        public event EventHandler<TCaptureItemSelectedEventArgs> CaptureItemSelectedEvent;

        public event EventHandler GotoCommunicationPageEvent;

        public event EventHandler GotoContactPageEvent;
        
        public event EventHandler ShowApplicationByLogicEvent;

        public event EventHandler MinimizeApplicationByLogicEvent;

        public event EventHandler SpecialMinimizingEvent;

        public event ItemEventHandler<ChangedSetting> SettingsChanged;

        public event EventHandler SettingsVisibleChanged;

        /// <summary>
        /// The setters below pass their property names explicitly, so the CallerMemberName default
        /// only applies when a property calls this without an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnSettingsVisibleChanged()
        {
            SettingsVisibleChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion


        #region Variables

        /// <summary>
        /// Read again on every CallListUpdated to get the current number of calls; the subscription
        /// itself is made once, in the constructor.
        /// </summary>
        private readonly ICallHandler callHandler;

        private bool isSettingsVisible;
        private bool isLicensingVisible;
        private bool isAboutVisible;

        #endregion


        #region ConstructorPart

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="callHandler"></param>
        public ApplicationStateHandler(ICallHandler callHandler)
        {
            this.callHandler = callHandler;
            // A null callHandler makes this line throw a NullReferenceException, so a call handler
            // must be supplied.
            this.callHandler.CallListUpdated += CallHandler_CallListUpdated;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Only this flag has a second event: PropertyChanged subscribers are notified first, then
        /// SettingsVisibleChanged fires, and both see the new value already stored.
        /// </summary>
        public bool IsSettingsVisible
        {
            get { return this.isSettingsVisible; }

            set
            {
                // Assigning the current value does nothing, so setting true twice raises each
                // event only once; every flag below uses the same guard.
                if (isSettingsVisible == value)
                {
                    return;
                }

                this.isSettingsVisible = value;

                OnPropertyChanged("IsSettingsVisible");
                OnSettingsVisibleChanged();
            }
        }

        public bool IsLicensingVisible
        {
            get { return this.isLicensingVisible; }

            set
            {
                if (this.isLicensingVisible == value)
                {
                    return;
                }

                this.isLicensingVisible = value;

                OnPropertyChanged("IsLicensingVisible");
            }
        }

        public bool IsAboutVisible
        {
            get { return this.isAboutVisible; }

            set
            {
                if (isAboutVisible == value)
                {
                    return;
                }

                isAboutVisible = value;

                OnPropertyChanged("IsAboutVisible");
            }
        }

        private bool isCommunicationVisible;

        public bool IsCommunicationVisible
        {
            get { return isCommunicationVisible; }
            set
            {
                if (isCommunicationVisible != value)
                {
                    isCommunicationVisible = value;
                    OnPropertyChanged("IsCommunicationVisible");
                }
            }
        }

        private bool isContactPageVisible;

        public bool IsContactPageVisible
        {
            get { return isContactPageVisible; }
            set
            {
                if (isContactPageVisible != value)
                {
                    this.isContactPageVisible = value;
                    OnPropertyChanged("IsContactPageVisible");
                }
            }
        }

        private bool userIsLoggingOn;

        public bool UserIsLoggingOn
        {
            get { return this.userIsLoggingOn; }
            set
            {
                if (this.userIsLoggingOn == value)
                {
                    return;
                }

                this.userIsLoggingOn = value;
                OnPropertyChanged("UserIsLoggingOn");
            }
        }

        private bool isTextMessageDisabled;

        public bool IsTextMessageDisabled
        {
            get { return isTextMessageDisabled; }
            set
            {
                if (this.isTextMessageDisabled == value)
                {
                    return;
                }
                
                this.isTextMessageDisabled = value;
                OnPropertyChanged("IsTextMessageDisabled");
            }
        }

        private bool isMinimizedByUser;

        public bool IsMinimizedByUser
        {
            get { return isMinimizedByUser; }
            set
            {
                if (this.isMinimizedByUser == value)
                {
                    return;
                }
                
                isMinimizedByUser = value;
                OnPropertyChanged("IsMinimizedByUser");
            }
        }

        /// <summary>
        /// The notified name is the property's, not the field's, because bindings listen for
        /// IsWaitingForSpecialMinimizingAction.
        /// </summary>
        private bool waitingForSpecialMinimizingAction;

        public bool IsWaitingForSpecialMinimizingAction
        {
            get { return waitingForSpecialMinimizingAction; }
            set
            {
                if (this.waitingForSpecialMinimizingAction == value)
                {
                    return;
                }

                this.waitingForSpecialMinimizingAction = value;
                OnPropertyChanged("IsWaitingForSpecialMinimizingAction");
            }
        }

        #endregion


        #region Methods

        #region Interface

        /// <summary>
        /// These three methods only raise their events, and the actual showing or minimizing is
        /// done by subscribers; with no subscriber, a call has no effect.
        /// </summary>
        public void ShowApplicationByLogic()
        {
            ShowApplicationByLogicEvent?.Invoke(this, new EventArgs());
        }

        public void MinimizeApplicationByLogic()
        {
            MinimizeApplicationByLogicEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Uses its own event rather than MinimizeApplicationByLogicEvent, so subscribers can tell
        /// this request apart from one raised through MinimizeApplicationByLogic.
        /// </summary>
        public void MinimizeAsSpecialEvent()
        {
            SpecialMinimizingEvent?.Invoke(this, new EventArgs());
        }
        
        /// <summary>
        /// Triggers event for shortcut handling.
        /// </summary>
        /// <param name="shortcutType"></param>
        public void ShortcutAllItemsSelected(ShortcutType shortcutType)
        {

            // The selection is wrapped in event args and passed on unchanged; the item, contact
            // and capture methods below follow the same pattern.
            ShortcutAllItemsSelectedEvent?.Invoke(this, new TShortcutAllItemsSelectedEventArgs(shortcutType));
        }

        public void ShortcutItemSelected(Shortcut shortcutItem)
        {
            ShortcutItemSelectedEvent?.Invoke(this, new TShortcutItemSelectedEventArgs(shortcutItem));
        }

        public void ResolveEditContact(ContactViewModel contactViewModel)
        {
            ResolveEditContactEvent?.Invoke(this, new ResolveEditContactEventArgs(contactViewModel));
        }

        public void CaptureItemSelected(SnapshotViewModel capture)
        {
            CaptureItemSelectedEvent?.Invoke(this, new TCaptureItemSelectedEventArgs(capture));
        }

        public void GotoCommunicationPage()
        {
            GotoCommunicationPageEvent?.Invoke(this, new EventArgs());
        }

        public void GotoContactPage()
        {
            GotoContactPageEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Public, unlike the other On methods here, and passes the ChangedSetting straight to
        /// subscribers without wrapping it.
        /// </summary>
        public void OnSettingsChanged(ChangedSetting changedSetting)
        {
            SettingsChanged?.Invoke(this, changedSetting);
        }

        #endregion
        #region private

        /// <summary>
        /// The count comes from the call handler's list at the moment the event arrives, not from
        /// the event args, and only the zero-to-one and one-to-zero edges trigger anything.
        /// </summary>
        private void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            var count = this.callHandler.CallList.Count;

            // Example, with the count read after the change: adding a first call gives 1 and shows
            // the application; adding a second gives 2 and does nothing; removing one of two
            // leaves 1 and does nothing; removing the last leaves 0 and minimizes.
            if (count == 1 && e.Update == CallListUpdate.CallAdded)
            {
                ShowApplicationByLogic();
            }
            else if (count == 0 && e.Update == CallListUpdate.CallRemoved)
            {
                MinimizeApplicationByLogic();
            }
        }

        #endregion
        #endregion
    }
}
