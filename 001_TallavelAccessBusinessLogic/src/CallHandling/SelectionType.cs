namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// None is the zero value, so an unset selection type reads as None.
    /// </summary>
    public enum SelectionType
    {
        None,

        Call,

        Participant,

        DirectDial,

        // Names the view models use. A contact picked in any list is the participant the handler
        // dials or forwards to; a picked call is the call selection; a typed number is the direct dial.
        // The active call and a contact just dialled from the list are selections of their own.
        Contact = Participant,
        Selected = Participant,
        Favorites = Participant,
        Journal = Participant,
        ChangeSelection = Participant,
        Video = Participant,
        SelectedItemIsContact = Participant,
        SelectedCall = Call,
        User = Call,
        Number = DirectDial,
        ActiveCall = 4,
        DirectSelect = 5,
    }
}
