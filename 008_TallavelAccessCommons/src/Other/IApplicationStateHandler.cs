namespace Tallavel.Access.Commons.Other
{
    using System;
    using System.ComponentModel;
    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.BusinessLogic.Other;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.ControlLibrary.Other;

    /// <summary>
    /// Interface for the application state handler.
    /// </summary>
    public interface IApplicationStateHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// Fires when a capture was selected.
        /// </summary>
        event EventHandler<TCaptureItemSelectedEventArgs> CaptureItemSelectedEvent;

        /// <summary>
        /// Fires when communication should be shown.
        /// </summary>
        event EventHandler GotoCommunicationPageEvent;

        /// <summary>
        /// Fires when contact page should be shown.
        /// </summary>
        event EventHandler GotoContactPageEvent;

        /// <summary>
        /// Fires when not owned object want minimize the app.
        /// </summary>
        event EventHandler MinimizeApplicationByLogicEvent;

        /// <summary>
        /// Fires when communication should edit a contact.
        /// </summary>
        event EventHandler<ResolveEditContactEventArgs> ResolveEditContactEvent;

        /// <summary>
        /// Fires when shortcut buttons have been activated.
        /// </summary>
        event EventHandler<TShortcutAllItemsSelectedEventArgs> ShortcutAllItemsSelectedEvent;

        /// <summary>
        /// Fires when a shortcut was selected.
        /// </summary>
        event EventHandler<TShortcutItemSelectedEventArgs> ShortcutItemSelectedEvent;

        /// <summary>
        /// Fires when not owned object want show the app.
        /// </summary>
        event EventHandler ShowApplicationByLogicEvent;

        /// <summary>
        /// Fires when a special minimizing was activated.
        /// </summary>
        event EventHandler SpecialMinimizingEvent;

        /// <summary>
        /// Fires when a setting has been changed.
        /// </summary>
        event ItemEventHandler<ChangedSetting> SettingsChanged;

        /// <summary>
        /// Fires when settings view has been shown/hidden.
        /// </summary>
        event EventHandler SettingsVisibleChanged;

        /// <summary>
        /// Gets or sets a value indicating whether about view is shown.
        /// </summary>
        bool IsAboutVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether communication is shown.
        /// </summary>
        bool IsCommunicationVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether contact page is shown.
        /// </summary>
        bool IsContactPageVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether licensing is shown.
        /// </summary>
        bool IsLicensingVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating that the application is manual minimized.
        /// </summary>
        bool IsMinimizedByUser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether settings view is showing.
        /// </summary>
        bool IsSettingsVisible { get; set; }

        /// <summary>
        /// Gets or sets whether the text message area is disabled.
        /// </summary>
        bool IsTextMessageDisabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app wants special minimizing.
        /// </summary>
        bool IsWaitingForSpecialMinimizingAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is logging on.
        /// </summary>
        bool UserIsLoggingOn { get; set; }

        /// <summary>
        /// Called when any setting has been changed.
        /// </summary>
        /// <param name="changedSetting">Changed setting.</param>
        void OnSettingsChanged(ChangedSetting changedSetting);

        /// <summary>
        /// Initiate capture selected event.
        /// </summary>
        /// <param name="capture">Selected item.</param>
        void CaptureItemSelected(SnapshotViewModel capture);

        /// <summary>
        /// Initiate show communication event.
        /// </summary>
        void GotoCommunicationPage();

        /// <summary>
        /// Initiate go to contact page event.
        /// </summary>
        void GotoContactPage();

        /// <summary>
        /// Initiate minimize app request.
        /// </summary>
        void MinimizeApplicationByLogic();

        /// <summary>
        /// Initiate special minimize event.
        /// </summary>
        void MinimizeAsSpecialEvent();

        /// <summary>
        /// Initiate resolve contact event.
        /// </summary>
        /// <param name="contactViewModel">Contact to edit.</param>
        void ResolveEditContact(ContactViewModel contactViewModel);

        /// <summary>
        /// Initiate shortcut buttons activated event.
        /// </summary>
        /// <param name="shortcutType">Shortcut type.</param>
        void ShortcutAllItemsSelected(ShortcutType shortcutType);

        /// <summary>
        /// Initiate shortcut actived event.
        /// </summary>
        /// <param name="shortcutItem">Shortcut item.</param>
        void ShortcutItemSelected(Shortcut shortcutItem);

        /// <summary>
        /// Initiate show application event.
        /// </summary>
        void ShowApplicationByLogic();
    }
}
