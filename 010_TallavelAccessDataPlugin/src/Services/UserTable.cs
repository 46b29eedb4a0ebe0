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
        Announcement
    }
}
