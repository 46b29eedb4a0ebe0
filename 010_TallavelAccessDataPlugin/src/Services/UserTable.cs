namespace Tallavel.Access.DataPlugin.Services
{
    /// <summary>
    /// Unknown has value 0, so a default UserTable is Unknown.
    /// </summary>
    public enum UserTable
    {
        Unknown,
        CallDetails,
        GrabPic,
        Voicemail,
        AddressBook,
        Announcement,
        // Names the business logic uses for the same members.
        CallDetailRecord = CallDetails,
        Snapshots = GrabPic,
        Voicemails = Voicemail,
        VoiceMessageRecord = Voicemail
    }
}
