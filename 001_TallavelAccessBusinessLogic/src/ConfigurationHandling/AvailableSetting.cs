/*
 * Selects which settings group the Load and Save methods of ISettingsHandler read or write.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    public enum AvailableSetting
    {
        Audio,

        Application,

        Telephony,

        User,

        Video
    }
}
