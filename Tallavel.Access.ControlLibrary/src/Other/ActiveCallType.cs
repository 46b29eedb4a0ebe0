namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>Which layout the active call area shows for the current call.</summary>
    public enum ActiveCallType
    {
        None,
        Call,
        Audio,
        Video,
        VideoLarge,
        VideoLargeFull,
        VideoSmallFull,
        Intercom,
        Incoming,
        OutgoingOrNoCall
    }
}
