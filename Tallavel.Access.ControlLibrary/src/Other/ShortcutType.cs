namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>Kind of notification a shortcut bar entry stands for.</summary>
    public enum ShortcutType
    {
        Missed,
        MissedCall,
        PhoneMissed,
        Voice,
        MissedVoiceMail,
        VoicemailReceived,
        VoiceMailRecord,
        AbortMessage
    }
}
