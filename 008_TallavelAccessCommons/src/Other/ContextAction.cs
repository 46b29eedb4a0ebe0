namespace Tallavel.Access.Commons.Other
{
    /// <summary>
    /// Enum with possible actions for the context menu.
    /// </summary>
    public enum ContextAction
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Call.
        /// </summary>
        Call = 1,

        /// <summary>
        /// Remove contact.
        /// </summary>
        DeleteContact = 2,

        /// <summary>
        /// Door opener.
        /// </summary>
        OpenDoor = 3,

        /// <summary>
        /// Switch a door light
        /// </summary>
        SwitchDoorLight = 4,

        /// <summary>
        /// Remove from Favorites.
        /// </summary>
        RemoveFromFavorites = 5,

        /// <summary>
        /// Add to Favorites.
        /// </summary>
        AddToFavorites = 6,

        /// <summary>
        /// To toggle a value.
        /// </summary>
        ToggleValue = 7,

        /// <summary>
        /// Set to top.
        /// </summary>
        MoveToTop = 8,

        /// <summary>
        /// Move one up.
        /// </summary>
        MoveOneUp = 9,

        /// <summary>
        /// Move one down.
        /// </summary>
        MoveOneDown = 10,

        /// <summary>
        /// Set to bottom.
        /// </summary>
        MoveToBottom = 11,

        /// <summary>
        /// Add to cams.
        /// </summary>
        AddToScan = 12,

        /// <summary>
        /// Remove from cams.
        /// </summary>
        RemoveFromScan = 13,

        /// <summary>
        /// Activate.
        /// </summary>
        Activate = 14,

        /// <summary>
        /// Deactivate.
        /// </summary>
        Deactivate = 15,

        /// <summary>
        /// Reject.
        /// </summary>
        RejectCall = 16,

        /// <summary>
        /// Accept.
        /// </summary>
        AcceptCall = 17,

        /// <summary>
        /// End.
        /// </summary>
        EndCall = 18,

        /// <summary>
        /// Hold.
        /// </summary>
        HoldCall = 19,

        /// <summary>
        /// Reconnect.
        /// </summary>
        ActivateCall = 20,

        /// <summary>
        /// Transfer.
        /// </summary>
        TransferCall = 21,

        /// <summary>
        /// Remove journal entry.
        /// </summary>
        DeleteJournalEntry = 22,

        /// <summary>
        /// Enable doormatic.
        /// </summary>
        EnableDoormatic = 23,

        /// <summary>
        /// Disable doormatic.
        /// </summary>
        DisableDoormatic = 24,

        /// <summary>
        /// Add.
        /// </summary>
        Add = 25,

        /// <summary>
        /// Remove.
        /// </summary>
        Remove = 26,

        /// <summary>
        /// Resume video.
        /// </summary>
        StartResume = 27,

        /// <summary>
        /// Pause video.
        /// </summary>
        StopPause = 28,

        /// <summary>
        /// Take a snapshot.
        /// </summary>
        MakeSnapshot = 29,

        /// <summary>
        /// Show application.
        /// </summary>
        ShowApplication = 30,

        /// <summary>
        /// Close the application.
        /// </summary>
        CloseApplication = 31,

        /// <summary>
        /// Start the do-not-disturb-mode.
        /// </summary>
        EnableDoNotDisturb = 32,

        /// <summary>
        /// Quit the do not disturb-mode.
        /// </summary>
        DisableDoNotDisturb = 33,

        /// <summary>
        /// Execute redirection.
        /// </summary>
        ExecuteRedirection = 34,
    }

    /// <summary>
    /// Actions offered for an entry, numbered separately from ContextAction. Members sharing a name
    /// do not share a value. For example, OpenDoor is 3 in both, but Call is 1 there and 0 here,
    /// and ToggleValue is 7 there and 19 here. Converting between the two enums by integer cast
    /// therefore picks the wrong member for most names, so map by name instead.
    /// </summary>
    public enum ContextActionType
    {
        /// <summary>
        /// Eintrag anrufen
        /// </summary>
        Call = 0,

        /// <summary>
        /// Eintrag anmelden
        /// </summary>
        Announcement = 1,

        /// <summary>
        /// Türlautsprecher an-/ ausschalten
        /// </summary>
        SwitchDoorLight = 2,

        /// <summary>
        /// Tür öffnen
        /// </summary>
        OpenDoor = 3,

        /// <summary>
        /// Textnachricht verfassen
        /// </summary>
        WriteMessage = 4,

        /// <summary>
        /// Textnachricht löschen
        /// </summary>
        DeleteMessage = 5,

        /// <summary>
        /// Textnachricht speichern (leer)
        /// </summary>
        SaveMessage = 6,

        /// <summary>
        /// Textnachricht bestätigen
        /// </summary>
        AcknowledgeMessage = 7,

        /// <summary>
        /// Sprachaufzeichnung bestätigen
        /// </summary>
        AcceptCall = 8,

        /// <summary>
        /// Sprachaufnahme pausieren
        /// </summary>
        PauseCall = 9,

        /// <summary>
        /// Sprachaufnahme verwerfen
        /// </summary>
        DeclineCall = 10,

        /// <summary>
        /// Sprachnachricht beenden
        /// </summary>
        FinishCall = 11,

        /// <summary>
        /// Sprachnachricht weiterleiten
        /// </summary>
        ForwardCall = 12,

        /// <summary>
        /// Unbeaufsichtigten Anruf weiterleiten
        /// </summary>
        ForwardUnattendedCall = 13,

        /// <summary>
        /// Kontakt im Journal löschen
        /// </summary>
        DeleteContact = 14,

        /// <summary>
        /// Reactivate a call. This member has the value 15 here but 20 in ContextAction.
        /// </summary>
        ActivateCall = 15,

        /// <summary>
        /// Toggle the favorite state of an entry. ContextAction has no matching member, only the
        /// separate add and remove actions.
        /// </summary>
        ToggleFavorites = 16,

        /// <summary>
        /// Add the entry to favorites. This member has the value 17 here but 6 in ContextAction.
        /// </summary>
        AddToFavorites = 17,

        /// <summary>
        /// Remove the entry from favorites. This member has the value 18 here but 5 in
        /// ContextAction.
        /// </summary>
        RemoveFromFavorites = 18,

        /// <summary>
        /// Toggle a value. This member has the value 19 here but 7 in ContextAction.
        /// </summary>
        ToggleValue = 19,
    }
}
